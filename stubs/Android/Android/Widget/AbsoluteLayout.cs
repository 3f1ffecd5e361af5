// Stand-in for Mono.Android's Android.Widget.AbsoluteLayout: children at the x and y their layout params give.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context context) : base(context) { }
		public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (var i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				var p = child.LayoutParameters as LayoutParams;
				var x = PaddingLeft + (p?.X ?? 0);
				var y = PaddingTop + (p?.Y ?? 0);
				child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
			}
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height, int x, int y) : base(width, height)
			{
				X = x;
				Y = y;
			}

			public int X { get; set; }
			public int Y { get; set; }
		}
	}
}
