using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Ralmetra.Controls
{
	/// <summary>
	/// A grid whose scrolling can be switched off (ScrollEnabled), as ScrollDisabledListView does for lists.
	/// </summary>
	public class ScrollDisabledGridView : GridView
	{
		public ScrollDisabledGridView(Context context) : base(context) { }

		public ScrollDisabledGridView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ScrollDisabledGridView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		protected ScrollDisabledGridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool ScrollEnabled { get; set; } = true;

		/// <summary>A move while scrolling is off is consumed here, so it neither scrolls the grid nor reaches the items.</summary>
		public override bool DispatchTouchEvent(MotionEvent ev) =>
			(!ScrollEnabled && ev.Action == MotionEventActions.Move) || base.DispatchTouchEvent(ev);
	}
}
