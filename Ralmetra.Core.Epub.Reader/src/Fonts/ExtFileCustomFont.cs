/*
 * Describes a font whose files are referenced by path, and writes each style's source as
 * url('path');. The constructor requires the regular Path. Each optional style path turns on its
 * Supports flag when it is non-empty, so the base class emits an extra @font-face block with that
 * url for the style. For example, Path 'f/r.ttf' plus BoldPath 'f/b.ttf' yield two blocks, and the
 * second also declares font-weight: bold.
 */
using System;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Fonts
{
    /// <summary>
    /// 扩展的字体文件类，定义字体为Eposb的外部字体。
    /// </summary>
    public class ExtFileCustomFont : AbstractCustomFont
    {
        public string Path { get; private set; }
        public ExtFileCustomFont(string name, string family, string path)
            : base(name, family)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("path");
            Path = path;
        }

        /// <summary>
        /// These can be changed after construction. Setting one to null or empty removes that
        /// style's block from the next output.
        /// </summary>
        public string BoldPath { get; set; }
        public string ItalicPath { get; set; }
        public string ObliquePath { get; set; }
        public string BoldItalicPath { get; set; }
        public string ItalicObliquePath { get; set; }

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
            // Writes only the url and a semicolon. The base class has already written 'src: ' and
            // closes the block afterwards.
            sb.AppendFormat("url('{0}');", Path);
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
