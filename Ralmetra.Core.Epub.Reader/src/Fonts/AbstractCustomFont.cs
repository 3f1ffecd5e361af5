using System;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Fonts
{
    /// <summary>
    /// Abstract class for a custom font.
    /// Contains font name - the identifier of the font, and font family name - the name that will be rendered in CSS.
    /// </summary>
    public abstract class AbstractCustomFont
    {
        /// <summary>
        /// Font name, i.e. the identifier for font (not a value for CSS file).
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// css file font-family name
        /// </summary>
        public string FontFamily { get; private set; }

        protected AbstractCustomFont(string name, string family)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");
            if (String.IsNullOrEmpty(family))
                throw new ArgumentException("family");

            Name = name;
            FontFamily = family;
        }

        /// <summary>
        /// Indicates whether bold font is implemented
        /// </summary>
        protected virtual bool SupportsBold
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates whether a font that can be displayed in italics exists
        /// </summary>
        protected virtual bool SupportsItalic
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates whether a font that can be displayed in oblique exists
        /// </summary>
        protected virtual bool SupportsOblique
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates whether a font that can be displayed in bolded italic exists
        /// </summary>
        protected virtual bool SupportsBoldItalic
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates whether a font that can be displayed in italic oblique exists
        /// </summary>
        protected virtual bool SupportsItalicOblique
        {
            get { return false; }
        }

        /// <summary>
        /// This one will build CSS fragment for inlining this font in the main .css file
        /// </summary>
        /// <param name="sb"></param>
        public void InlineFontFace(StringBuilder sb)
        {
            InlineFontFaceStart(sb);
            InlineRegularFontSource(sb);
            // The regular block states no weight or style, so the CSS defaults of normal apply.
            sb.AppendLine("}");

            if (SupportsBold)
            {
                InlineFontFaceStart(sb);
                InlineBoldFontSource(sb);
                sb.AppendLine("\tfont-weight: bold;");
                sb.AppendLine("}");
            }

            if (SupportsBoldItalic)
            {
                InlineFontFaceStart(sb);
                InlineBoldItalicFontSource(sb);
                sb.AppendLine("\tfont-weight: bold;");
                sb.AppendLine("\tfont-style: italic;");
                sb.AppendLine("}");
            }

            if (SupportsItalic)
            {
                InlineFontFaceStart(sb);
                InlineItalicFontSource(sb);
                sb.AppendLine("\tfont-style: italic;");
                sb.AppendLine("}");
            }

            if (SupportsOblique)
            {
                InlineFontFaceStart(sb);
                InlineObliqueFontSource(sb);
                sb.AppendLine("\tfont-style: oblique;");
                sb.AppendLine("}");
            }

            if (SupportsItalicOblique)
            {
                InlineFontFaceStart(sb);
                InlineItalicObliqueFontSource(sb);
                // The font-style value is written exactly as given here.
                sb.AppendLine("\tfont-style: oblique;");
                sb.AppendLine("}");
            }
        }

        private void InlineFontFaceStart(StringBuilder sb)
        {
            sb.AppendLine("@font-face {");
            // The family name is written without quotes, so names with spaces or special
            // characters depend on how the CSS engine parses bare identifiers.
            sb.AppendFormat("\tfont-family: {0};\r\n", FontFamily);
            sb.Append("\tsrc: ");
        }

        /// <summary>
        /// In the named contructor this is treated as 'Regular' font. 
        /// </summary>
        /// <param name="sb"></param>
        protected abstract void InlineRegularFontSource(StringBuilder sb);
        /// <summary>
        /// Inline font that will be used to create font resource when displaying in bolded font
        /// </summary>
        /// <param name="sb"></param>
        protected virtual void InlineBoldFontSource(StringBuilder sb)
        {
        }
        /// <summary>
        /// Inline font that will be used to create font resource when displaying in italic font
        /// </summary>
        /// <param name="sb"></param>
        protected virtual void InlineItalicFontSource(StringBuilder sb)
        {
            
        }
        /// <summary>
        /// Inline font that will be used to create font resource when displaying in oblique font
        /// </summary>
        /// <param name="sb"></param>
        protected virtual void InlineObliqueFontSource(StringBuilder sb)
        {
            
        }
        /// <summary>
        /// Inline font that will be used to create font resource when displaying in bolded italic font
        /// </summary>
        /// <param name="sb"></param>
        protected virtual void InlineBoldItalicFontSource(StringBuilder sb)
        {
            
        }
        /// <summary>
        /// Inline font that will be used to create font resource when displaying in italic oblique font
        /// </summary>
        /// <param name="sb"></param>
        protected virtual void InlineItalicObliqueFontSource(StringBuilder sb)
        {
            
        }

        public override bool Equals(object obj)
        {
            AbstractCustomFont fc = obj as AbstractCustomFont;
            if (fc == null)
                return false;

            return string.Equals(Name, fc.Name, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // Matches Equals, which compares Name only.
            return (Name == null ? 0 : Name.GetHashCode());
        }

        public override string ToString()
        {
            return "Name=" + Name + ", Family=" + FontFamily;
        }
    }
}
