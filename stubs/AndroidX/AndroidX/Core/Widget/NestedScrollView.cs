// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.Widget.NestedScrollView (minimal, for
// MAUI's MauiScrollView and Forms' ScrollViewRenderer): a
// frame whose one child scrolls up and down; it keeps its scroll position.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace AndroidX.Core.Widget
{
	public partial class NestedScrollView : FrameLayout
	{
		public NestedScrollView(Context context) : base(context) { }
		public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public NestedScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected NestedScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool FillViewport { get; set; }

		/// <summary>Scrolls up and down only, within the child's height once laid out.</summary>
		public override void ScrollTo(int x, int y)
		{
			var child = GetChildAt(0);
			if (child != null && child.Height > 0)
				y = Math.Max(0, Math.Min(y, child.Height - (Height - PaddingTop - PaddingBottom)));
			base.ScrollTo(0, y);
		}
	}
}
