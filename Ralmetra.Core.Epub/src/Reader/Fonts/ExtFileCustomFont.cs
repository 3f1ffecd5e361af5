/*
 * Describes a custom font whose faces come from external files. A regular file path is required;
 * bold, italic and bold-italic paths are optional settable properties. The oblique and
 * italic-oblique paths are exposed read-only through private backing properties. Each Supports
 * override is true exactly when its path is non-empty. Each Inline override writes that path as a
 * CSS url source.
 */
using System;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Fonts
{
    public class ExtFileCustomFont: AbstractCustomFont
    {
        public string Path { get; private set; }

        /// <summary>
        /// A null or empty path is rejected, so the regular face always has a source.
        /// </summary>
        public ExtFileCustomFont(string name, string family, string path) :base(name, family)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("path");

            Path = path;
        }

        public string BoldPath { get; set; }

        public string ItalicPath { get; set; }

        public string ObliquePath { get { return _obliquePath; } }
        private string _obliquePath {get; set;}

        public string BoldItalicPath {get; set;}

        public string ItalicObliquePath{get {return _italicObliquePath;}}
        private string _italicObliquePath {get; set;}

        protected override bool SupportsBold
        {
            get { return !string.IsNullOrEmpty(BoldPath); }
        }

        protected override bool SupportsBoldItalic
        {
            get { return !string.IsNullOrEmpty(BoldItalicPath); }
        }

        protected override bool SupportsItalic
        {
            get { return !string.IsNullOrEmpty(ItalicPath); }
        }

        protected override bool SupportsItalicOblique
        {
            get { return !string.IsNullOrEmpty(ItalicObliquePath); }
        }

        protected override bool SupportsOblique
        {
            get { return !string.IsNullOrEmpty(ObliquePath); }
        }

        protected override void InlineRegularFontSource(StringBuilder sb)
        {
            // The path is inserted as it stands between single quotes and followed by a semicolon;
            // for example, fonts/a.ttf gives url('fonts/a.ttf');.
            sb.AppendFormat("url('{0}');",Path);
        }

        protected override void InlineBoldFontSource(StringBuilder sb)
        {
            sb.AppendFormat("url('{0}');", BoldPath);
        }

        protected override void InlineBoldItalicFontSource(StringBuilder sb)
        {
            sb.AppendFormat("url('{0}');", BoldItalicPath);
        }

        protected override void InlineItalicFontSource(StringBuilder sb)
        {
            sb.AppendFormat("url('{0}');", ItalicPath);
        }

        protected override void InlineItalicObliqueFontSource(StringBuilder sb)
        {
            sb.AppendFormat("url('{0}');", ItalicObliquePath);
        }

        protected override void InlineObliqueFontSource(StringBuilder sb)
        {
            sb.AppendFormat("url('{0}');", ObliquePath);
        }
    }
}
