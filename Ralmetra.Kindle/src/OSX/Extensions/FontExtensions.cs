/*
 * Converts an Xwt font to an AppKit NSFont. It asks one lazily created Mac font backend handler to
 * build font data from the font's family, size, style, weight and stretch. A null font throws, and
 * a result that has no NSFont gives None.
 */
using System;
using AppKit;
using Optional;
using Xwt;
using Xwt.Drawing;
using Xwt.Mac;

namespace Ralmetra.Kindle.OSX.Extensions
{
    public static class FontExtensions
    {
        public static Option<NSFont> ToNSFont(this Font font)
        {
            if (font == null) throw new ArgumentNullException(nameof(font));

            return (FontBackendHandler.Create(font.Family, font.Size, font.Style, font.Weight, font.Stretch) as FontData)
                ?.Font.SomeNotNull() ?? Option.None<NSFont>();
        }

        private static readonly Lazy<MacFontBackendHandler> _fontBackendHandler =
            new Lazy<MacFontBackendHandler>(() => new MacFontBackendHandler());

        private static MacFontBackendHandler FontBackendHandler => _fontBackendHandler.Value;
    }
}
