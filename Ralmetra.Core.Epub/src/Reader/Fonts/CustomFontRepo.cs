/*
 * Keeps registered custom fonts in an insertion-ordered list and a name-keyed dictionary, both
 * guarded by one lock on the list, and writes their @font-face blocks into a StringBuilder.
 * AddFont first removes any equal font, so adding a font whose Name is already present replaces it
 * instead of duplicating it. Lookups return null for an empty name or an unknown name.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Fonts
{
    public class CustomFontRepo
	{
        private readonly List<AbstractCustomFont> fonts = new List<AbstractCustomFont>();
        /// <summary>
        /// Keyed by Name and kept in step with the list, so each name appears at most once in
        /// either collection.
        /// </summary>
        private readonly Dictionary<string, AbstractCustomFont> fontByName = new Dictionary<string, AbstractCustomFont>();

        public void AddFont(AbstractCustomFont font)
        {
            if (font == null) throw new ArgumentNullException("font");
            
            lock (fonts)
            {
                // List.Remove goes through AbstractCustomFont.Equals, which compares only Name. A
                // different instance with the same name is therefore dropped before the new one is
                // appended at the end.
                RemoveFont(font);
                fonts.Add(font);
                fontByName[font.Name] = font;
            }
        }

        public void RemoveFont(AbstractCustomFont font)
        {
            if (font == null) throw new ArgumentNullException("font");

            lock (fonts)
            {
                fonts.Remove(font);
                // Removes by name, so the entry goes even when the stored instance differs from
                // the one passed in.
                fontByName.Remove(font.Name);
            }
        }

        public AbstractCustomFont GetFontByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            lock (fonts)
            {
                if (fontByName.ContainsKey(name))
                    return fontByName[name];

                return null;
            }
        }

        internal void AddFontDeclarations(StringBuilder sb)
        {
            // fonts is read here under the lock, so fonts added at the same time wait for the
            // loop.
            lock (fonts)
            {
                if (fonts.Count == 0) return;

                foreach (var font in fonts)
                {
                    // Each font writes its regular block plus one block per style it supports, in
                    // list order.
                    font.InlineFontFace(sb);
                }
            }
        }
	}
}
