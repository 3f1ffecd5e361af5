/*
 * Draws a bitmap or a text layout onto an Android Canvas at a given top-left position. Both
 * methods leave an extra saved state on the canvas stack after drawing.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using global::Android.Graphics;
    using global::Android.Text;

    #endregion

    public static class CanvasExtensions
    {
        #region Methods

        public static void DrawImage(this Canvas canvas, Bitmap bitmap, int x, int y)
        {
            if (canvas == null)
            {
                throw new ArgumentNullException(nameof(canvas));
            }

            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            // The destination keeps the bitmap's own size. For example, a 40x20 bitmap at (10,5)
            // fills (10,5)-(50,25). The null source rect draws the whole bitmap, and the null
            // paint uses the defaults.
            var dest = new Rect(x, y, x + bitmap.Width, y + bitmap.Height);

            canvas.DrawBitmap(bitmap, null, dest, null);
            canvas.Save();
        }

        public static void DrawText(this Canvas canvas, Layout layout, int x, int y)
        {
            if (canvas == null)
            {
                throw new ArgumentNullException(nameof(canvas));
            }

            if (layout == null)
            {
                throw new ArgumentNullException(nameof(layout));
            }

            // Layout draws from the canvas origin, so the canvas is moved to (x,y). Saving first
            // lets the Restore below undo the move.
            canvas.Save();
            canvas.Translate(x, y);

            layout.Draw(canvas);

            // Restoring undoes the translation, which relies on the Save made above; Save then
            // pushes a fresh state for the next call.
            canvas.Restore();
            canvas.Save();
        }

        #endregion
    }
}
