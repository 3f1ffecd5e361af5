using Android.Content;
using Android.Util;
using Android.Views;
using Microsoft.Maui.Platform;

namespace Ralmetra.Droid.Controls
{
    /// <summary>
    /// The scroll view of a parallax background: the app moves it, the user cannot. It takes every
    /// touch for itself and does nothing with it, so its content never sees a touch either.
    /// </summary>
    public class ParallaxBackgroundScrollView : MauiScrollView
    {
        public ParallaxBackgroundScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev) => true;

        public override bool OnTouchEvent(MotionEvent e) => true;
    }
}
