// Stand-in for Mono.Android's Android.Views.ViewGroup: keeps its children in order, finds views by
// id in its tree and hands touches to the child under the finger; it lays nothing out on a screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public abstract partial class ViewGroup : View
	{
		readonly List<View> _children = new List<View>();
		bool _disallowIntercept;

		protected ViewGroup(Context context) : base(context) { }
		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected ViewGroup(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		internal IReadOnlyList<View> Children => _children;

		public int ChildCount => _children.Count;
		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
		public int IndexOfChild(View child) => _children.IndexOf(child);

		public bool ClipChildren { get; set; } = true;
		public bool ClipToPadding { get; set; } = true;
		public bool ChildrenDrawingOrderEnabled { get; set; }
		public DescendantFocusability DescendantFocusability { get; set; }

		public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());
		public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
		public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
		public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			child.Parent?.RemoveView(child);
			child.LayoutParameters = @params;
			if (index < 0 || index > _children.Count)
				_children.Add(child);
			else
				_children.Insert(index, child);
			child.Parent = this;
			if (IsAttachedToWindow)
				child.DispatchAttachedToWindow();
			RequestLayout();
		}

		/// <summary>The measure spec a child gets from its parent's spec, the parent's padding and the
		/// child's wanted size (exact, match-parent or wrap-content), as Android's.</summary>
		public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
		{
			var size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
			var mode = MeasureSpec.GetMode(spec);
			if (childDimension >= 0)
				return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
			if (mode == MeasureSpecMode.Unspecified)
				return MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.Unspecified);
			if (childDimension == LayoutParams.MatchParent)
				return MeasureSpec.MakeMeasureSpec(size, mode);
			return MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.AtMost);
		}

		protected virtual LayoutParams GenerateDefaultLayoutParams() =>
			new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

		public virtual void RemoveView(View child)
		{
			if (!_children.Remove(child))
				return;
			child.DispatchDetachedFromWindow();
			child.Parent = null;
			RequestLayout();
		}

		public virtual void RemoveViewAt(int index)
		{
			var child = GetChildAt(index);
			if (child != null)
				RemoveView(child);
		}

		public virtual void RemoveAllViews()
		{
			foreach (var child in _children.ToList())
				RemoveView(child);
		}

		internal override View FindViewTraversal(int id)
		{
			if (Id == id)
				return this;
			foreach (var child in _children)
			{
				var found = child.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		// Layout resources: there are no layout files here, so a view group a layout was inflated
		// into makes the layout's views as the code asks for them by id and type.

		internal bool HoldsInflatedLayout { get; set; }

		/// <summary>The layout resources inflated into this group.</summary>
		internal List<int> InflatedLayouts { get; } = new List<int>();

		/// <summary>This group or the first group under it that a layout was inflated into (an activity's content view).</summary>
		internal ViewGroup InflatedLayoutHolder() =>
			HoldsInflatedLayout ? this : _children.OfType<ViewGroup>().Select(child => child.InflatedLayoutHolder()).FirstOrDefault(holder => holder != null);

		internal View AddLayoutChild(Type viewType, int id)
		{
			if (viewType.IsAbstract)
				return null;
			View child;
			var contextCtor = viewType.GetConstructor(new[] { typeof(Context) });
			if (contextCtor != null)
				child = (View)contextCtor.Invoke(new object[] { Context });
			else
				return null;
			child.Id = id;
			AddView(child);
			return child;
		}

		// Touch: the group may keep a touch to itself, else the last-added child under the finger gets it.

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
		{
			_disallowIntercept = disallowIntercept;
			Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
		}

		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (_disallowIntercept || !OnInterceptTouchEvent(e))
			{
				for (var i = _children.Count - 1; i >= 0; i--)
				{
					var child = _children[i];
					if (child.Visibility != ViewStates.Visible || !Contains(child, e.GetX(), e.GetY()))
						continue;
					var local = MotionEvent.Obtain(e);
					local.OffsetLocation(ScrollX - child.Left, ScrollY - child.Top);
					if (child.DispatchTouchEvent(local))
						return true;
				}
			}
			if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
				_disallowIntercept = false;
			return base.DispatchTouchEvent(e);
		}

		bool Contains(View child, float x, float y)
		{
			x += ScrollX;
			y += ScrollY;
			return x >= child.Left && x < child.Right && y >= child.Top && y < child.Bottom;
		}

		public virtual ActionMode StartActionModeForChild(View originalView, ActionMode.ICallback callback) =>
			Parent?.StartActionModeForChild(originalView, callback);

		public virtual ActionMode StartActionModeForChild(View originalView, ActionMode.ICallback callback, ActionModeType type) =>
			Parent?.StartActionModeForChild(originalView, callback, type);

		public override WindowInsets DispatchApplyWindowInsets(WindowInsets insets)
		{
			var result = base.DispatchApplyWindowInsets(insets);
			foreach (var child in _children)
				child.DispatchApplyWindowInsets(insets);
			return result;
		}

		public override void Draw(Android.Graphics.Canvas canvas)
		{
			base.Draw(canvas);
			foreach (var child in _children)
				if (child.Visibility == ViewStates.Visible)
					child.Draw(canvas);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source)
			{
				if (source is MarginLayoutParams margins)
					SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}
}
