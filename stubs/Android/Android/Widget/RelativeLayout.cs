// Stand-in for Mono.Android's Android.Widget.RelativeLayout: children placed by their rules
// (aligned to the parent's edges or centred); rules relative to siblings keep the child at its margins.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public GravityFlags Gravity { get; set; }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
			new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int maxWidth = 0, maxHeight = 0;
			for (var i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				var p = child.LayoutParameters;
				child.Measure(GetChildMeasureSpec(widthMeasureSpec, PaddingLeft + PaddingRight, p?.Width ?? ViewGroup.LayoutParams.WrapContent),
					GetChildMeasureSpec(heightMeasureSpec, PaddingTop + PaddingBottom, p?.Height ?? ViewGroup.LayoutParams.WrapContent));
				var m = p as ViewGroup.MarginLayoutParams;
				maxWidth = Math.Max(maxWidth, child.MeasuredWidth + (m?.LeftMargin ?? 0) + (m?.RightMargin ?? 0));
				maxHeight = Math.Max(maxHeight, child.MeasuredHeight + (m?.TopMargin ?? 0) + (m?.BottomMargin ?? 0));
			}
			SetMeasuredDimension(ResolveSize(Math.Max(maxWidth + PaddingLeft + PaddingRight, MinimumWidth), widthMeasureSpec),
				ResolveSize(Math.Max(maxHeight + PaddingTop + PaddingBottom, MinimumHeight), heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			var innerWidth = r - l - PaddingLeft - PaddingRight;
			var innerHeight = b - t - PaddingTop - PaddingBottom;
			for (var i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				var p = child.LayoutParameters as LayoutParams;
				var m = child.LayoutParameters as ViewGroup.MarginLayoutParams;
				int width = child.MeasuredWidth, height = child.MeasuredHeight;
				var x = PaddingLeft + (m?.LeftMargin ?? 0);
				var y = PaddingTop + (m?.TopMargin ?? 0);
				if (p != null)
				{
					if (p.HasRule(LayoutRules.CenterInParent) || p.HasRule(LayoutRules.CenterHorizontal))
						x = PaddingLeft + (innerWidth - width) / 2;
					else if (p.HasRule(LayoutRules.AlignParentRight) || p.HasRule(LayoutRules.AlignParentEnd))
						x = PaddingLeft + innerWidth - width - p.RightMargin;
					if (p.HasRule(LayoutRules.CenterInParent) || p.HasRule(LayoutRules.CenterVertical))
						y = PaddingTop + (innerHeight - height) / 2;
					else if (p.HasRule(LayoutRules.AlignParentBottom))
						y = PaddingTop + innerHeight - height - p.BottomMargin;
				}
				child.Layout(x, y, x + width, y + height);
			}
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			readonly Dictionary<LayoutRules, int> _rules = new Dictionary<LayoutRules, int>();

			public LayoutParams(int w, int h) : base(w, h) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			/// <summary>-1 stands for "true" for the rules that take no anchor, as Android's.</summary>
			public void AddRule(LayoutRules verb) => _rules[verb] = -1;
			public void AddRule(LayoutRules verb, int subject) => _rules[verb] = subject;
			public void RemoveRule(LayoutRules verb) => _rules.Remove(verb);
			public bool HasRule(LayoutRules verb) => _rules.TryGetValue(verb, out var value) && value != 0;

			public int[] GetRules()
			{
				var rules = new int[22];
				foreach (var rule in _rules)
					rules[(int)rule.Key] = rule.Value;
				return rules;
			}
		}
	}
}
