// Stand-in for Mono.Android's Android.Widget.HorizontalScrollView: a frame whose one child scrolls across; it keeps its
// scroll position.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context) { }
		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool FillViewport { get; set; }
		public bool SmoothScrollingEnabled { get; set; } = true;

		/// <summary>Scrolls across only, within the child's width once laid out.</summary>
		public override void ScrollTo(int x, int y)
		{
			var child = GetChildAt(0);
			if (child != null && child.Width > 0)
				x = Math.Max(0, Math.Min(x, child.Width - (Width - PaddingLeft - PaddingRight)));
			base.ScrollTo(x, 0);
		}

		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
		public void SmoothScrollBy(int dx, int dy) => ScrollTo(ScrollX + dx, ScrollY + dy);
	}
}
