/*
 * Gives NSTextField two helpers: one turns an Xwt font into an NSFont and sets it, leaving the
 * font unchanged if no NSFont comes back; the other measures the label and adds bottom padding to
 * the height.
 */
using AppKit;
using System;
using Foundation;
using CoreGraphics;

namespace Ralmetra.Kindle.OSX.Extensions
{
    public static class NSTextFieldExtensions
    {
        public static void SetFont(this NSTextField label, Xwt.Drawing.Font font)
        {
            if (label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }
            if (font == null)
            {
                throw new ArgumentNullException(nameof(font));
            }

            void action(NSFont nsFont) => label.Font = nsFont;

            FontExtensions.ToNSFont(font)
                .MatchSome(action);
        }

        public static CGSize SizeThatFits(this NSTextField label, CGSize size, nfloat bottomPadding)
        {
            if (label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            // An instance method wins over an extension method, so this calls AppKit's own
            // SizeThatFits and does not recurse.
            var labelSize = label.SizeThatFits(size);
            // Only the height grows: with a measured size of 100x20 and a padding of 4, the result
            // is 100x24.
            labelSize.Height += bottomPadding;

            return labelSize;
        }
    }
}
