/*
 * An ImageView subclass that adds no behaviour of its own: each constructor passes its arguments
 * to the matching ImageView constructor, so it can be created from code or inflated from layouts.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Ralmetra.Droid.Renderers
{
    public class DroidFastImage : ImageView
    {
        public DroidFastImage(Context context) : base(context)
        {
        }

        public DroidFastImage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DroidFastImage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public DroidFastImage(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        /// <summary>
        /// This is the constructor Xamarin.Android uses to wrap an existing Java object.
        /// </summary>
        protected DroidFastImage(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
