/*
 * An ImageView that keeps ImageView's measured width and sets its height to 1.5 times that width.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Ralmetra.Controls
{
    public class CoverImageView : ImageView
    {
        public CoverImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CoverImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // Example: width 200 gives height 300. The height spec's limits are not applied to
            // this value.
            var measuredHeight = (int) System.Math.Round(1.5f*MeasuredWidth);
            SetMeasuredDimension(MeasuredWidth, measuredHeight);
        }
    }
}
