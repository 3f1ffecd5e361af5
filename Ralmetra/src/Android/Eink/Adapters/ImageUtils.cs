/*
 * Decodes image files into bitmaps, either at full size or subsampled by a power of two so that
 * the result stays at least as large as a requested size.
 */
using Android.Graphics;
using Android.Media;

namespace Ralmetra.Android.Eink.Adapters
{
    static class ImageUtils
    {
        static internal Bitmap DecodeFile(string path)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            return BitmapFactory.DecodeFile(path, options);
        }

        /// <summary>
        /// A first pass reads only the dimensions. The scale then doubles while halving both sides
        /// still meets the request. E.g. 1000x800 with 300x200 required: 500x400 passes, giving
        /// scale 2, then 250 is below 300, so the image decodes at half size.
        /// </summary>
        static internal Bitmap DecodeFile(string path, int requiredWidth, int requiredHeight)
        {
            BitmapFactory.Options options = new BitmapFactory.Options() { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(path, options);

            int imageWidth = options.OutWidth;
            int imageHeight = options.OutHeight;
            int scale = 1;
            while (true)
            {
                if (imageWidth / 2 < requiredWidth || imageHeight / 2 < requiredHeight)
                    break;
                imageWidth /= 2;
                imageHeight /= 2;
                scale *= 2;
            }

            BitmapFactory.Options decodeOptions = new BitmapFactory.Options() { InSampleSize = scale };
            return BitmapFactory.DecodeFile(path, decodeOptions);
        }
    }
}
