/*
 * A ViewPager whose swiping is switched by the is_swipe_enabled XML attribute. When the flag is
 * off, it neither handles nor intercepts touch events, so swipes do not turn pages.
 */
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Ralmetra.Controls
{
    public class CustomViewPager : ViewPager
    {
        private readonly bool _isSwipeEnabled;

        /// <summary>
        /// Without attributes the flag stays false, so swiping is off.
        /// </summary>
        public CustomViewPager(Context context) : base(context)
        {
            
        }

        public CustomViewPager(Context context, IAttributeSet attrs) : base (context, attrs)
        {
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomViewPager);
            var attributeCount = a.IndexCount;
            // Only attributes present in the XML are visited, so a layout that omits
            // is_swipe_enabled also leaves the flag false.
            for (var i = 0; i < attributeCount; ++i)
            {
                var attr = a.GetIndex(i);
                if (attr == Resource.Styleable.CustomViewPager_is_swipe_enabled)
                {
                    _isSwipeEnabled = a.GetBoolean(attr, true);
                }
            }

            a.Recycle();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return _isSwipeEnabled && base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return _isSwipeEnabled && base.OnInterceptTouchEvent(ev);
        }
    }
}
