using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using ListView = global::Android.Widget.ListView;

namespace Ralmetra.Controls
{
	/// <summary>
	/// A list whose scrolling can be switched off (ScrollEnabled): while it is off, drags over the list do not
	/// scroll it, while taps still reach its items.
	/// </summary>
	public class ScrollDisabledListView : ListView
	{
		public ScrollDisabledListView(Context context) : base(context) { }

		public ScrollDisabledListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ScrollDisabledListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public ScrollDisabledListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

		protected ScrollDisabledListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool ScrollEnabled { get; set; } = true;

		/// <summary>A move while scrolling is off is consumed here, so it neither scrolls the list nor reaches the items.</summary>
		public override bool DispatchTouchEvent(MotionEvent ev) =>
			(!ScrollEnabled && ev.Action == MotionEventActions.Move) || base.DispatchTouchEvent(ev);
	}
}
