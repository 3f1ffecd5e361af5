/*
 * Produces a blurred, downscaled copy of a view or bitmap with the platform RenderScript blur
 * intrinsic. The input is shrunk to 40%, padded to a multiple of four on each side and converted
 * to ARGB_8888 if needed. It is then blurred into a new bitmap, and the intermediate is recycled.
 * The returned bitmap keeps the reduced size, not the source's.
 */
using Android.Graphics;
using Android.Content;
using Android.Views;
using System;
using View = global::Android.Views.View;
using Android.Renderscripts;
using Element = global::Android.Renderscripts.Element;

namespace Ralmetra.Controls
{
    public class BlurBuilder
    {
        private static float BitmapScale = 0.4f;
        private static float BlurRadius = 21.5f;

        public static Bitmap Blur(View v)
        {
            return Blur(v.Context, GetScreenshot(v));
        }

        public static Bitmap Blur(Context ctx, Bitmap image)
        {
            // Example: 1080×1920 scales to 432×768. Both are already multiples of four, yet the
            // alignment step still adds 4, giving 436×772.
            int width = (int)Math.Round(image.Width * BitmapScale);
            int height = (int)Math.Round(image.Height * BitmapScale);

            // Align on four bytes
            width = width - width % 4 + 4;
            height = height - height % 4 + 4;

            var inputBitmap = Bitmap.CreateScaledBitmap(image, width, height, false);
            // The U8_4 blur element works on four bytes per pixel, so a 16-bit RGB_565 bitmap is
            // first copied to ARGB_8888 and the scaled copy is released.
            if (inputBitmap.GetConfig() == Bitmap.Config.Rgb565)
            {
                var inputBitmapOld = inputBitmap;
                inputBitmap = ConvertRgb565ToArgb888(inputBitmap);
                inputBitmapOld.Recycle();
                inputBitmapOld.Dispose();
            }

            Bitmap outputBitmap = Bitmap.CreateBitmap(inputBitmap);

            RenderScript rs = RenderScript.Create(ctx);
            ScriptIntrinsicBlur theIntrinsic = ScriptIntrinsicBlur.Create(rs, Element.U8_4(rs));

            Allocation tmpIn = Allocation.CreateFromBitmap(rs, inputBitmap);
            Allocation tmpOut = Allocation.CreateFromBitmap(rs, outputBitmap);
            // The radius applies to the scaled bitmap, so relative to the source it spans about
            // 21.5 / 0.4 ≈ 54 pixels. The intrinsic accepts radii up to 25.
            theIntrinsic.SetRadius(BlurRadius);
            theIntrinsic.SetInput(tmpIn);
            theIntrinsic.ForEach(tmpOut);
            tmpOut.CopyTo(outputBitmap);

            // Only the intermediate is released; the image passed in stays owned by the caller.
            inputBitmap.Recycle();
            inputBitmap.Dispose();

            return outputBitmap;
        }

        private static Bitmap ConvertRgb565ToArgb888(Bitmap bitmap)
        {
            return bitmap.Copy(Bitmap.Config.Argb8888, true);
        }

        private static Bitmap GetScreenshot(View v)
        {
            // Renders the view at its current laid-out size. A view with zero width or height
            // makes CreateBitmap throw.
            Bitmap bitmap = Bitmap.CreateBitmap(v.Width, v.Height, Bitmap.Config.Argb8888);
            Canvas c = new Canvas(bitmap);
            v.Draw(c);
            return bitmap;
        }
    }
}
