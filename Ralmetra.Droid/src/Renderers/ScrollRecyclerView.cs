/*
 * Subclasses RecyclerView to expose all four standard constructors and add a HasFooter flag, which
 * this class stores but never reads itself.
 */
using System;
using Android.Content;
using Android.Util;
using AndroidX.RecyclerView.Widget;

namespace Ralmetra.Droid.Renderers
{
    public class ScrollRecyclerView : RecyclerView
    {
        /// <summary>
        /// The handle constructor lets the Android runtime wrap a Java-created instance in this
        /// managed type.
        /// </summary>
        public ScrollRecyclerView(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ScrollRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public ScrollRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ScrollRecyclerView(Context context) : base(context)
        {
        }

        public bool HasFooter { get; set; }
    }
}
