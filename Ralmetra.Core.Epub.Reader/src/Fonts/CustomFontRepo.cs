/*
 * Keeps a registry of custom fonts, one per Name, and writes @font-face rules for all of them into
 * a StringBuilder in the order they were added. A list keeps that order for output and a
 * dictionary gives lookup by name. Both are changed together under a lock on the list, so they
 * always hold the same fonts.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Fonts
{
    public class CustomFontRepo
    {
        private readonly List<AbstractCustomFont> fonts = new List<AbstractCustomFont>();
        private readonly Dictionary<string, AbstractCustomFont> fontByName = new Dictionary<string, AbstractCustomFont>();

        public void AddFont(AbstractCustomFont font)
        {
            if (font == null)
                throw new ArgumentNullException("font");

            // RemoveFont first drops any font with the same Name, because Equals compares Name
            // ordinally. A replacement therefore also moves to the end of the output order.
            lock (fonts)
            {
				//替换同名的原有字体。
                RemoveFont(font);
                fonts.Add(font);
                fontByName[font.Name] = font;
            }
        }


        public void RemoveFont(AbstractCustomFont font)
        {
            if (font == null)
                throw new ArgumentNullException("font");

            lock (fonts)
            {
                fonts.Remove(font);
                fontByName.Remove(font.Name);
            }
        }

        public AbstractCustomFont GetFontByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (fonts)
            {
                // Returns null for an unknown name, just as for null or empty input.
                return fontByName.ContainsKey(name) ? fontByName[name] : null;
            }
        }

        /// <summary>
        /// Reads the list under the lock, so a font added or removed meanwhile waits for the
        /// enumeration.
        /// </summary>
        internal void AddFontDeclarations(StringBuilder sb)
        {
            lock (fonts)
            {
                if (fonts.Count == 0)
                    return;
                foreach (AbstractCustomFont font in fonts)
                {
                    font.InlineFontFace(sb);
                }
            }
        }
    }
}
