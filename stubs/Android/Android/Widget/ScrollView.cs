// Stand-in for Mono.Android's Android.Widget.ScrollView: a frame whose one child scrolls down; it keeps its
// scroll position.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool FillViewport { get; set; }
		public bool SmoothScrollingEnabled { get; set; } = true;

		/// <summary>Scrolls down only, within the child's height once laid out.</summary>
		public override void ScrollTo(int x, int y)
		{
			var child = GetChildAt(0);
			if (child != null && child.Height > 0)
				y = Math.Max(0, Math.Min(y, child.Height - (Height - PaddingTop - PaddingBottom)));
			base.ScrollTo(0, y);
		}

		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
		public void SmoothScrollBy(int dx, int dy) => ScrollTo(ScrollX + dx, ScrollY + dy);
	}
}
