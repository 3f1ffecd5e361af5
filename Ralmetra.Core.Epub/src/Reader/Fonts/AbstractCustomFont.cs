using System;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Fonts
{
    /// <summary>Abstract font that can be used by <see cref="EpubReader"/>.</summary>
    public abstract class AbstractCustomFont
    {
        /// <summary>Name of font as you see in reader's preferences.</summary>
        public string Name { get; private set; }

        /// <summary>Name of font as it appears in book's css. Usually equals to <see cref="Name"/>.</summary>
        public string FontFamily { get; private set; }

        /// <summary>Create new self-contained font.</summary> 
        /// <param name="name">Name of font as you see in reader's preferences</param>
        /// <param name="family">Name of font as it appears in book's css. Should usually be the same as <see cref="Name"/>.</param>
        protected AbstractCustomFont(string name, string family)
        {
            // Both names are required, because they are written into CSS and used for equality.
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("name");
            if (string.IsNullOrEmpty(family)) throw new ArgumentException("family");

            this.Name = name;
            this.FontFamily = family;
        }

        /// <summary>When true method <see cref="InlineBoldFontSource">InlineBoldFontSource</see> should inline correct font definition.</summary>
        protected virtual bool SupportsBold { get { return false; } }

        /// <summary>When true method <see cref="InlineItalicFontSource">InlineItalicItalicFontSource</see> should inline correct font definition.</summary>
        protected virtual bool SupportsItalic { get { return false; } }

        /// <summary>When true method <see cref="InlineObliqueFontSource">InlineObliqueFontSource</see> should inline correct font definition.</summary>
        protected virtual bool SupportsOblique { get { return false; } }

        /// <summary>When true method <see cref="InlineBoldItalicFontSource">InlineBoldItalicFontSource</see> should inline correct font definition.</summary>
        protected virtual bool SupportsBoldItalic { get { return false; } }

        /// <summary>When true method <see cref="InlineItalicObliqueFontSource">InlineItalicObliqueFontSource</see> should inline correct font definition.</summary>
        protected virtual bool SupportsItalicOblique { get { return false; } }

        /// <summary>Stellt Schriftart-Deklarationen in das Style-Tag eines HTML.</summary>
        /// <remarks>
        /// Da selbst das aktuelle MnO nicht zuverlässig auf zusätzliche Ordner mit Schriftarten zugreifen kann, müssen diese als Stream der Ausgabe hinzugefügt werden.
        /// Die aktuelle Ausgabe besitzt die <c>!DOCTYPE</c>-Deklaration <c>&lt;!DOCTYPE html&gt;</c>, so dass die
        /// nicht-standardisierte <c>@font-face</c>-Deklarationswiese aus der css-Version 2
        /// </remarks>
        /// <see cref="http://www.w3.org/TR/CSS2/fonts.html#font-descriptions"/>
        /// nicht benutzt werden kann. Stattdessen erfolgt dies gemäß css-Version 3
        /// </remarks>
        /// <see cref="http://www.w3.org/TR/css3-fonts/#font-face-rule"/>
        /// </remarks>
        /// <param name="sb">StringBuilder</param>
        public void InlineFontFace(StringBuilder sb)
        {
            // The regular face is always written. The style variants follow only if the subclass
            // enables them.
            InlineFontFaceStart(sb);
            InlineRegularFontSource(sb);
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
                // This emits a comma-separated font-style value as written.
                sb.AppendLine("\tfont-style: italic, oblique;");
                sb.AppendLine("}");
            }
        }

        /// <summary>Writes opening tag of 'font-face' element.</summary>
        private void InlineFontFaceStart(StringBuilder sb)
        {
            sb.AppendLine("@font-face {");
            // The family is written without quotes, so names containing spaces or commas reach the
            // CSS unchanged.
            sb.AppendFormat("\tfont-family: {0};\r\n", FontFamily);
            sb.Append("\tsrc: ");
        }


        /// <summary>Called to inline 'src' value for regular font (non bold, non italic) in 'font-face' element.</summary>
        protected abstract void InlineRegularFontSource(StringBuilder sb);

        /// <summary>When called again (after <see cref="SupportsBold"/>> is set to true and <see cref="InlineBoldFontSource"/> is overridden) should inline 'src' value for bold font in 'font-face' element.</summary>
        protected virtual void InlineBoldFontSource(StringBuilder sb) { }

        /// <summary>When called again (after <see cref="SupportsItalic"/>> is set to true and <see cref="InlineItalicFontSource"/> is overridden) should inline 'src' value for italic font in 'font-face' element.</summary>
        protected virtual void InlineItalicFontSource(StringBuilder sb) { }

        /// <summary>When called again (after <see cref="SupportsOblique"/>> is set to true and <see cref="InlineObliqueFontSource"/> is overridden) should inline 'src' value for oblique font in 'font-face' element.</summary>
        protected virtual void InlineObliqueFontSource(StringBuilder sb) { }

        /// <summary>When called again (after <see cref="SupportsBoldItalic"/> is set to true and  <see cref="InlineBoldItalicFontSource"/> is overridden) should inline 'src' value for bold italic font in 'font-face' element.</summary>
        protected virtual void InlineBoldItalicFontSource(StringBuilder sb) { }

        /// <summary>When called again (after <see cref="SupportsItalicOblique"/> is set to true and  <see cref="InlineItalicObliqueFontSource"/> is overridden) should inline 'src' value for bold italic font in 'font-face' element.</summary>
        protected virtual void InlineItalicObliqueFontSource(StringBuilder sb) { }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            var other = obj as AbstractCustomFont;
            if (other == null)
                return false;

            // Fonts are identified by Name only. Two fonts with the same name and a different
            // family are equal.
            return String.Equals(Name, other.Name, StringComparison.InvariantCulture);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            if (Name == null)
                return 0;

            return Name.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("Name={0}, Family={1}", Name, FontFamily);
        }
    }
}
