/*
 * Runs the same blur pipeline as BlurBuilder, built on the support library's RenderScript
 * (Android.Support.V8.Renderscript) instead of the platform one. It shrinks to 40%, pads each side
 * to a multiple of four, ensures ARGB_8888, runs the blur intrinsic into a new bitmap and releases
 * the intermediate. The result stays at the reduced size.
 */
using Android.Graphics;
using Android.Content;
using Android.Views;
using System;
using View = global::Android.Views.View;
using Android.Support.V8.Renderscript;
using Element = global::Android.Support.V8.Renderscript.Element;

namespace Ralmetra.Controls
{
    public class BlurBuilderCompat
    {
        private static float BitmapScale = 0.4f;
        private static float BlurRadius = 21.5f;

        public static Bitmap Blur(View v)
        {
            return Blur(v.Context, GetScreenshot(v));
        }

        public static Bitmap Blur(Context ctx, Bitmap image)
        {
            // Example: 500×300 becomes 200×120 after scaling, and the alignment step turns that
            // into 204×124.
            int width = (int)Math.Round(image.Width * BitmapScale);
            int height = (int)Math.Round(image.Height * BitmapScale);

            // Align on four bytes
            width = width - width % 4 + 4;
            height = height - height % 4 + 4;

            var inputBitmap = Bitmap.CreateScaledBitmap(image, width, height, false);
            // The U8_4 element needs four bytes per pixel, so a 16-bit RGB_565 bitmap is copied to
            // ARGB_8888 and the scaled copy is released.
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
            // The radius is applied at 40% scale, so it covers about 54 source pixels. The
            // intrinsic accepts radii up to 25.
            theIntrinsic.SetRadius(BlurRadius);
            theIntrinsic.SetInput(tmpIn);
            theIntrinsic.ForEach(tmpOut);
            tmpOut.CopyTo(outputBitmap);

            // Only the intermediate is released; the caller keeps ownership of image.
            inputBitmap.Recycle();
            inputBitmap.Dispose();

            return outputBitmap;
        }

        private static Bitmap GetScreenshot(View v)
        {
            // Draws the view at its laid-out size; a zero width or height makes CreateBitmap
            // throw.
            Bitmap bitmap = Bitmap.CreateBitmap(v.Width, v.Height, Bitmap.Config.Argb8888);
            Canvas c = new Canvas(bitmap);
            v.Draw(c);
            return bitmap;
        }

        private static Bitmap ConvertRgb565ToArgb888(Bitmap bitmap)
        {
            return bitmap.Copy(Bitmap.Config.Argb8888, true);
        }
    }
}
