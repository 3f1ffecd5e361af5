/*
 * Describes a book image with its original pixel size and input position, and computes a display
 * size that fits given bounds while keeping the aspect ratio.
 */
using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class ImageSize
    {
        public Int32 Width { get; set; }
        public Int32 Height { get; set; }
        public Boolean NeedsResize { get; set; }
    }

    public class ImageData
    {
        public ContentItem Image { get; internal set; }
        public Int32 OriginalWidth { get; internal set; }
        public Int32 OriginalHeight { get; internal set; }
        public Int32 InputPosition { get; internal set; }

        public ImageSize FitToScreen(Int32 width, Int32 height)
        {
            ImageSize newSize = new ImageSize { Width = OriginalWidth, Height = OriginalHeight };

            // no resize if not necessary
            if (newSize.Width < width && newSize.Height < height)
            {
                return newSize;
            }

            // Reached when either side meets or exceeds its bound. For example, 1200x800 into
            // 600x1000 gives scales 0.5 and 1.25; the smaller, 0.5, yields 600x400.
            newSize.NeedsResize = true;

            Single wScale = (Single)width / newSize.Width;
            Single hScale = (Single)height / newSize.Height;

            Single scale = Math.Min(wScale, hScale);
            
            // Casting truncates toward zero, so each side can end up to one pixel under the exact
            // scaled value.
            newSize.Width = (Int32)(newSize.Width * scale);
            newSize.Height = (Int32)(newSize.Height * scale);

            return newSize;
        }

        public override string ToString()
        {
            return Image.ArchivePath;
        }
    }
}
