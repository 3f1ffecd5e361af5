using AppKit;
using Optional;
using System;
using CoreGraphics;

namespace Ralmetra.Kindle.OSX.Extensions
{
    public static class NSImageExtensions
    {
        const double CoverHeightToWidthRatio = 1.5;
        public static bool HasValidCoverAspectRatio(this NSImage image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            // All images (cover thumbnails and banned covers) have 320x240 (ratio 4:3).
            // Should a smaller image be detected (not likely given the EXACT sizes of those             
            // images) it will be considered valid anyway. The method is a simple filter
            // for the cover/thumbnail images, which are known to have constant width and
            // significantly larger height.
            // With that in mind, set wide range of the ratio for (possibly) flexibility.
            if (!image.HasValidData()) return false;

            // HasValidData guarantees a non-zero width, so the division is defined. Height/width
            // at most 1.5 passes: 240/320 = 0.75 passes, 450/300 = 1.5 passes, 460/300 ≈ 1.53
            // fails.
            return ((image.Size.Height / image.Size.Width) <= CoverHeightToWidthRatio);
        }

        public static bool HasValidData(this NSImage image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            return image.IsValid && 
                   image.Size.Width >= nfloat.Epsilon && 
                   image.Size.Height >= nfloat.Epsilon;
        }

        public static NSImage Resize(this NSImage image, CGSize targetSize)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            // A zero or negative width or height cannot produce a drawable target image.
            if (targetSize.Width < nfloat.Epsilon || targetSize.Height < nfloat.Epsilon)
            {
                throw new ArgumentOutOfRangeException(nameof(targetSize));
            }

            NSImage result = new NSImage(targetSize);
            result.LockFocus();
            var targetFrame = new CGRect(CGPoint.Empty, targetSize);
            // An empty source rect draws the whole image, stretched to the target frame, so the
            // aspect ratio is not preserved.
            image.DrawInRect(targetFrame, CGRect.Empty, NSCompositingOperation.SourceOver, 1);
            result.UnlockFocus();
            return result;
        }
    }
}
