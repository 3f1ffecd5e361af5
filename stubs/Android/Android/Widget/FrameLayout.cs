// Stand-in for Mono.Android's Android.Widget.FrameLayout: children stacked on each other, each
// placed by its gravity and margins inside the frame.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public GravityFlags ForegroundGravity { get; set; }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

		/// <summary>Measures every child against the frame and takes the largest (or the exact size asked).</summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int maxWidth = 0, maxHeight = 0;
			for (var i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				child.Measure(GetChildMeasureSpec(widthMeasureSpec, PaddingLeft + PaddingRight, child.LayoutParameters?.Width ?? ViewGroup.LayoutParams.WrapContent),
					GetChildMeasureSpec(heightMeasureSpec, PaddingTop + PaddingBottom, child.LayoutParameters?.Height ?? ViewGroup.LayoutParams.WrapContent));
				maxWidth = Math.Max(maxWidth, child.MeasuredWidth);
				maxHeight = Math.Max(maxHeight, child.MeasuredHeight);
			}
			SetMeasuredDimension(ResolveSize(Math.Max(maxWidth + PaddingLeft + PaddingRight, MinimumWidth), widthMeasureSpec),
				ResolveSize(Math.Max(maxHeight + PaddingTop + PaddingBottom, MinimumHeight), heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			for (var i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				var margins = child.LayoutParameters as ViewGroup.MarginLayoutParams;
				var gravity = (child.LayoutParameters as LayoutParams)?.Gravity ?? GravityFlags.NoGravity;
				int width = child.MeasuredWidth, height = child.MeasuredHeight;
				var x = PaddingLeft + (margins?.LeftMargin ?? 0);
				var y = PaddingTop + (margins?.TopMargin ?? 0);
				var innerWidth = right - left - PaddingLeft - PaddingRight;
				var innerHeight = bottom - top - PaddingTop - PaddingBottom;
				if ((gravity & GravityFlags.CenterHorizontal) == GravityFlags.CenterHorizontal && (gravity & GravityFlags.Left) != GravityFlags.Left)
					x = PaddingLeft + (innerWidth - width) / 2;
				else if ((gravity & GravityFlags.Right) == GravityFlags.Right && (gravity & GravityFlags.Left) != GravityFlags.Left)
					x = PaddingLeft + innerWidth - width - (margins?.RightMargin ?? 0);
				if ((gravity & GravityFlags.CenterVertical) == GravityFlags.CenterVertical && (gravity & GravityFlags.Top) != GravityFlags.Top)
					y = PaddingTop + (innerHeight - height) / 2;
				else if ((gravity & GravityFlags.Bottom) == GravityFlags.Bottom && (gravity & GravityFlags.Top) != GravityFlags.Top)
					y = PaddingTop + innerHeight - height - (margins?.BottomMargin ?? 0);
				child.Layout(x, y, x + width, y + height);
			}
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public GravityFlags Gravity { get; set; } = GravityFlags.NoGravity;
		}
	}
}
