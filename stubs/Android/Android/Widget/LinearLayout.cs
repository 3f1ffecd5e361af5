// Stand-in for Mono.Android's Android.Widget.LinearLayout: children one after another, across or down.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Orientation Orientation { get; set; } = Orientation.Horizontal;
		public GravityFlags Gravity { get; set; }

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			var position = Orientation == Orientation.Vertical ? PaddingTop : PaddingLeft;
			for (var i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				var m = child.LayoutParameters as ViewGroup.MarginLayoutParams;
				if (Orientation == Orientation.Vertical)
				{
					position += m?.TopMargin ?? 0;
					child.Layout(PaddingLeft + (m?.LeftMargin ?? 0), position, PaddingLeft + (m?.LeftMargin ?? 0) + child.MeasuredWidth, position + child.MeasuredHeight);
					position += child.MeasuredHeight + (m?.BottomMargin ?? 0);
				}
				else
				{
					position += m?.LeftMargin ?? 0;
					child.Layout(position, PaddingTop + (m?.TopMargin ?? 0), position + child.MeasuredWidth, PaddingTop + (m?.TopMargin ?? 0) + child.MeasuredHeight);
					position += child.MeasuredWidth + (m?.RightMargin ?? 0);
				}
			}
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; } = GravityFlags.NoGravity;
		}
	}
}
