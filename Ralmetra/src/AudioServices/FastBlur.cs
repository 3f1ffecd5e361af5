/*
 * Produces a blurred, shrunk copy of a bitmap using a stack blur. The input is scaled to 40%, with
 * both sides rounded to a multiple of four and padded by four, and made ARGB_8888 and mutable. A
 * horizontal pass writes per-channel results into separate arrays; a vertical pass reads those
 * arrays and writes back into the pixel buffer, keeping each pixel's alpha. The returned bitmap
 * has the reduced size. The intermediate scaled bitmap is recycled, and the input bitmap is left
 * to the caller.
 */
using Android.Graphics;
using Java.Lang;
using Math = Java.Lang.Math;

namespace Ralmetra.AudioServices
{
    public static class FastBlur
    {
        /// <summary>
        /// Applied to both dimensions before blurring, so the blur runs on far fewer pixels and the
        /// result is smaller than the source.
        /// </summary>
        private static float BitmapScale = 0.4f;

        private static Bitmap ConvertRgb565ToArgb888(Bitmap bitmap)
        {
            // Makes a mutable ARGB_8888 copy; the caller recycles the RGB_565 source.
            return bitmap.Copy(Bitmap.Config.Argb8888, true);
        }

        /// <summary>
        /// radius counts pixels on each side at the scaled size, so the visible blur is wider on
        /// the original. A radius below 1 returns null.
        /// </summary>
        public static Bitmap DoBlur(this Bitmap sentBitmap, int radius = 20)
        {
            var width = Math.Round(sentBitmap.Width*BitmapScale);
            var height = Math.Round(sentBitmap.Height*BitmapScale);
            // Rounds down to a multiple of four, then adds four. For example, a 1000-pixel width
            // scales to 400, stays 400 and becomes 404; a 1012 width scales to 405, drops to 404
            // and becomes 408.
            width -= width%4;
            width += 4;
            height -= height%4;
            height += 4;

            var scaledSentBitmap = Bitmap.CreateScaledBitmap(sentBitmap, width, height, false);

            // RGB_565 is converted first and its scaled bitmap released right away; other configs
            // go straight to the copy below.
            if (scaledSentBitmap.GetConfig() == Bitmap.Config.Rgb565)
            {
                var bmp = scaledSentBitmap;
                scaledSentBitmap = ConvertRgb565ToArgb888(scaledSentBitmap);
                bmp.Recycle();
                bmp.Dispose();
            }

            // Stack Blur: a compromise between Gaussian Blur and Box blur.
            // It creates much better looking blurs than Box Blur, and is
            // much faster than a Gaussian Blur.
            //
            // It creates a kind of moving stack of colors whilst scanning
            // through the image. Thereby it just has to add one new block
            // of color to the right side of the stack and remove the
            // leftmost color. The remaining colors on the topmost layer of
            // the stack are either added on or reduced by one, depending on
            // if they are on the right or on the left side of the stack.

            var bitmap = scaledSentBitmap.Copy(Bitmap.Config.Argb8888, true);

            if (radius < 1)
            {
                return null;
            }

            var w = bitmap.Width;
            var h = bitmap.Height;

            // Packed ARGB ints in row-major order; index y*w+x.
            var pix = new int[w*h];

            bitmap.GetPixels(pix, 0, w, 0, 0, w, h);

            var wm = w - 1;
            var hm = h - 1;
            var wh = w*h;

            // divsum is the window length, 2*radius+1, and also the number of slots in the stack
            // ring.
            var divsum = radius + radius + 1;

            var r = new int[wh];
            var g = new int[wh];
            var b = new int[wh];
            int rsum = 0, gsum = 0, bsum = 0, x = 0, y = 0, i = 0, p = 0, yp = 0, yw = 0;
            // Caches the clamped index of the sample entering the window, filled on the first row
            // or column and reused afterwards. Its length fits either pass.
            var vmin = new int[Math.Max(w, h)];
            // (radius+1) squared is the sum of the triangular weights, so dv[sum] gives the
            // weighted average. For radius 2 the weights 1,2,3,2,1 add up to 9, which is 3*3. The
            // table spans 256 times that so a full 255 channel stays in range.
            var dvDivisor = (divsum + 1) >> 1;
            dvDivisor *= dvDivisor;
            var dv = new int[256*dvDivisor];
            for (i = 0; i < 256*dvDivisor; i++)
            {
                dv[i] = (i/dvDivisor);
            }

            int stackpointer;
            int stackstart;
            int[] sir;
            var rbs = 0;
            var r1 = radius + 1;

            var routsum = 0;
            int goutsum = 0;
            int boutsum = 0;
            var rinsum = 0;
            var ginsum = 0;
            var binsum = 0;

            // Ring buffer of divsum RGB triples holding the current window; stackpointer marks the
            // centre slot.
            var stack = new int[divsum][];
            for (int q = 0; q < divsum; q++)
            {
                stack[q] = new int[3];
            }

            for (y = 0; y < h; y++)
            {
                rinsum = ginsum = binsum = rsum = gsum = bsum = boutsum = goutsum = routsum = 0;

                // Primes the window for a row. Positions left of zero clamp to the first pixel and
                // positions past the end clamp to the last, so the edges are replicated.
                for (i = -radius; i <= radius; i++)
                {
                    p = pix[yp + Math.Min(wm, Math.Max(i, 0))];
                    sir = stack[i + radius];
                    sir[0] = (p & 0xff0000) >> 16;
                    sir[1] = (p & 0x00ff00) >> 8;
                    sir[2] = (p & 0x0000ff);

                    // Triangular weight, highest at the centre (radius+1) and 1 at each end.
                    rbs = r1 - Math.Abs(i);
                    rsum += sir[0]*rbs;
                    gsum += sir[1]*rbs;
                    bsum += sir[2]*rbs;

                    // outsum covers the centre and left half, insum the right half; these are the
                    // amounts the weighted sum gains or loses when the window slides by one.
                    if (i > 0)
                    {
                        rinsum += sir[0];
                        ginsum += sir[1];
                        binsum += sir[2];
                    }
                    else
                    {
                        routsum += sir[0];
                        goutsum += sir[1];
                        boutsum += sir[2];
                    }
                }
                stackpointer = radius;

                for (x = 0; x < w; x++)
                {
                    // Writes the current averaged value, then slides the window right by one: drop
                    // the outgoing left half, swap the oldest slot for the pixel at x+radius+1
                    // (clamped), and move the new centre sample from the in side to the out side.
                    r[yp] = dv[rsum];
                    g[yp] = dv[gsum];
                    b[yp] = dv[bsum];

                    rsum -= routsum;
                    gsum -= goutsum;
                    bsum -= boutsum;

                    stackstart = stackpointer - radius + divsum;
                    sir = stack[stackstart%divsum];

                    routsum -= sir[0];
                    goutsum -= sir[1];
                    boutsum -= sir[2];

                    // The entering column index depends only on x, so it is computed on the first
                    // row and reused for every later row.
                    if (y == 0)
                    {
                        vmin[x] = Math.Min(x + radius + 1, wm);
                    }
                    // yw is the row's start offset; yp is the write index, which runs continuously
                    // across rows.
                    p = pix[yw + vmin[x]];

                    sir[0] = (p & 0xff0000) >> 16;
                    sir[1] = (p & 0x00ff00) >> 8;
                    sir[2] = (p & 0x0000ff);

                    rinsum += sir[0];
                    ginsum += sir[1];
                    binsum += sir[2];

                    rsum += rinsum;
                    gsum += ginsum;
                    bsum += binsum;

                    stackpointer = (stackpointer + 1)%divsum;
                    sir = stack[(stackpointer)%divsum];

                    routsum += sir[0];
                    goutsum += sir[1];
                    boutsum += sir[2];

                    rinsum -= sir[0];
                    ginsum -= sir[1];
                    binsum -= sir[2];

                    yp++;
                }
                yw += w;
            }

            for (x = 0; x < w; x++)
            {
                rinsum = ginsum = binsum = rsum = gsum = bsum = boutsum = goutsum = routsum = 0;

                // yi starts radius rows above the top; max(0, yi) clamps those rows to row 0,
                // replicating the top edge.
                int yi = -radius*w;

                for (i = -radius; i <= radius; i++)
                {
                    yp = Math.Max(0, yi) + x;

                    sir = stack[i + radius];

                    sir[0] = r[yp];
                    sir[1] = g[yp];
                    sir[2] = b[yp];

                    rbs = r1 - Math.Abs(i);

                    rsum += r[yp]*rbs;
                    gsum += g[yp]*rbs;
                    bsum += b[yp]*rbs;

                    if (i > 0)
                    {
                        rinsum += sir[0];
                        ginsum += sir[1];
                        binsum += sir[2];
                    }
                    else
                    {
                        routsum += sir[0];
                        goutsum += sir[1];
                        boutsum += sir[2];
                    }

                    // Once i reaches hm, yi stops advancing, so for images no taller than the
                    // radius the later slots repeat the same row.
                    if (i < hm)
                    {
                        yi += w;
                    }
                }
                yp = x;
                stackpointer = radius;
                for (y = 0; y < h; y++)
                {
                    // Preserve alpha channel: ( 0xff000000 & pix[yi] )
                    pix[yp] = unchecked((int) (0xff000000 & pix[yp]) | (dv[rsum] << 16) | (dv[gsum] << 8) | dv[bsum]);

                    rsum -= routsum;
                    gsum -= goutsum;
                    bsum -= boutsum;

                    stackstart = stackpointer - radius + divsum;
                    sir = stack[stackstart%divsum];

                    routsum -= sir[0];
                    goutsum -= sir[1];
                    boutsum -= sir[2];

                    if (x == 0)
                    {
                        // Stores a row offset (already multiplied by w) for row y+radius+1,
                        // clamped to the last row, so adding x gives the channel-array index.
                        vmin[y] = (Math.Min(y + r1, hm)*w);
                    }
                    p = x + vmin[y];

                    sir[0] = r[p];
                    sir[1] = g[p];
                    sir[2] = b[p];

                    rinsum += sir[0];
                    ginsum += sir[1];
                    binsum += sir[2];

                    rsum += rinsum;
                    gsum += ginsum;
                    bsum += binsum;

                    stackpointer = (stackpointer + 1)%divsum;
                    sir = stack[stackpointer];

                    routsum += sir[0];
                    goutsum += sir[1];
                    boutsum += sir[2];

                    rinsum -= sir[0];
                    ginsum -= sir[1];
                    binsum -= sir[2];

                    // Steps down one row in the same column.
                    yp += w;
                }
            }
            // The blurred buffer goes back into the mutable copy. Only the intermediate scaled
            // bitmap is recycled here, because the returned bitmap is a separate copy.
            bitmap.SetPixels(pix, 0, w, 0, 0, w, h);
            scaledSentBitmap.Recycle();
            scaledSentBitmap.Dispose();
            return bitmap;
        }
    }
}
