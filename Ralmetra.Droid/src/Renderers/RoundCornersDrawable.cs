/*
 * Draws a bitmap clipped to a rounded rectangle that is inset from the drawable's bounds by a
 * fixed margin. The constructor wraps the bitmap in a clamped shader and records its size scaled
 * to the screen density. OnBoundsChange works out the inset rectangle. Draw then stretches the
 * shader over the canvas clip area and fills the rounded rectangle with it.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Application = Android.App.Application;

namespace Ralmetra.Droid.Renderers
{
    public class RoundCornersDrawable : Drawable
    {
        private readonly RectF _rect = new RectF();
        private readonly float _cornerRadius;
        private readonly Paint _paint;
        /// <summary>
        /// Source rectangle for the shader matrix, sized to the bitmap after scaling to the display
        /// density.
        /// </summary>
        private readonly RectF _bitmapRect = new RectF();
        private readonly int _margin;
        private BitmapShader _bitmapShader;
        private float[] mRadii = new float[8];

        public RoundCornersDrawable(Bitmap bitmap, float cornerRadius, int margin)
        {
            _cornerRadius = cornerRadius;
            _bitmapShader = new BitmapShader(bitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
            DisplayMetrics displayMetrics = Application.Context.Resources.DisplayMetrics;
            var bitmapWidth = bitmap?.GetScaledWidth(displayMetrics) ?? -1;
            var bitmapHeight = bitmap?.GetScaledHeight(displayMetrics) ?? -1;

            for (int i = 0; i < mRadii.Length; i++)
            {
                mRadii[i] = cornerRadius;
            }

            _bitmapRect.Set(0f, 0f, bitmapWidth, bitmapHeight);
            _paint = new Paint
            {
                AntiAlias = true
            };
            _paint.SetShader(_bitmapShader);
            _paint.SetStyle(Paint.Style.Fill);
            _margin = margin;
        }

        protected override void OnBoundsChange(Rect bounds)
        {
            base.OnBoundsChange(bounds);
            var width = bounds.Width();
            var height = bounds.Height();
            // The margin trims every side: for bounds 100 wide and 60 high with margin 4, the
            // rectangle is (4, 4, 96, 56).
            _rect.Set(_margin, _margin, (bounds.Width() - _margin), (bounds.Height() - _margin));
        }

        public override void Draw(Canvas canvas)
        {
            canvas.Save();
            Rect screen = canvas.ClipBounds;
            Matrix matrix = new Matrix();
            // ScaleToFit.Fill maps the bitmap onto the whole clip area without keeping its aspect
            // ratio. A 50×50 bitmap on a 200×100 clip is therefore scaled 4× horizontally and 2×
            // vertically.
            matrix.SetRectToRect(_bitmapRect, new RectF(screen), Matrix.ScaleToFit.Fill);
            _bitmapShader.SetLocalMatrix(matrix);
            // Only the inset rounded rectangle is painted; the margin strip and the cut corners
            // stay transparent.
            canvas.DrawRoundRect(_rect, _cornerRadius, _cornerRadius, _paint);
            canvas.Restore();
        }

        public override void SetAlpha(int alpha)
        {
            _paint.Alpha = alpha;
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            _paint.SetColorFilter(colorFilter);
        }

        /// <summary>
        /// Reported as translucent because the corners and the margin are left unpainted.
        /// </summary>
        public override int Opacity => (int)Format.Translucent;
    }
}
