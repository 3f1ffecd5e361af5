/*
 * Draws the current progress as a whole-number percentage centred above the thumb of a seek bar.
 * Initialize loads the thumb image drawable once and sizes the text paint from it. OnDraw uses
 * that drawable's width to place the text and its height to set the baseline. Setting TextColor
 * changes the paint colour and triggers a redraw.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Support.V4.Content;
using Android.Widget;
using Color = global::Android.Graphics.Color;
using Paint = global::Android.Graphics.Paint;

namespace Ralmetra.Controls
{
	/// <summary>
	/// Кастомный SeekBar с текстом над ползунком
	/// </summary>
	public class SeekBarWithValue : global::Android.Widget.SeekBar
	{
        private Paint p;
        private global::Android.Graphics.Drawables.Drawable d;

        public SeekBarWithValue(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SeekBarWithValue(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The drawable is used only for its intrinsic size, and the text size is half its
            // height.
            p = new Paint();
            d = ContextCompat.GetDrawable(Context, Resource.Drawable.MySeekBarImage);
            p.TextSize = d.IntrinsicHeight / 2;
        }

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			// Thumb left x: the progress fraction times the track width minus the thumb width,
			// in the view's own coordinates. Example: Progress 50, Max 100, a 500px-wide view, 40px thumb, Left 0
			// gives 230.
			int scale = (int)((double)Progress / (double)Max * ((Right - Left - d.IntrinsicWidth)));

			// The baseline sits below the image by 1.3 text sizes. For example, a 40px image with
			// 20px text gives 40 + 26 = 66.
			int fontHeight = (int)(d.IntrinsicHeight + p.TextSize * 1.3);

			// The int cast truncates the percentage; for example, Progress 2 of Max 3 gives 66.67,
			// which shows as 66%.
			var scaling = 100f * Progress / Max;
			var text = $"{(int)scaling}%";
            // Centres the text on the thumb by adding half the image width to the thumb's left x
            // and subtracting half the measured text width.
            canvas.DrawText(text, scale + d.IntrinsicWidth / 2 - p.MeasureText(text) / 2f, fontHeight, p);
		}

		public Color TextColor
		{
		    get { return p.Color; }
		    set
			{
		        p.Color = value;
				Invalidate();
			}
		}

        protected override void Dispose(bool disposing)
        {
            // The paint and the drawable are released after the base dispose and set to null, so a
            // later call skips them.
            base.Dispose(disposing);
            if (p != null)
            {
                p.Dispose();
            }
            if (d != null)
            {
                d.Dispose();
            }

            p = null;
            d = null;
        }
	}
}
