// Stand-in for Mono.Android's Android.Widget.AbsListView: a scrolling list; its scroll listener
// hears the scroll state and the visible window of items.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public abstract partial class AbsListView : AdapterView
	{
		IOnScrollListener _scrollListener;

		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int FirstVisiblePosition { get; private set; }

		/// <summary>How many items the list holds (its children here: items are views added to it).</summary>

		public void SetOnScrollListener(IOnScrollListener l)
		{
			_scrollListener = l;
			_scrollListener?.OnScroll(this, FirstVisiblePosition, Count - FirstVisiblePosition, Count);
		}

		/// <summary>A user scrolls the list so that the item at position comes first (a front end calls this).</summary>
		public void ScrollToPosition(int position)
		{
			position = Math.Max(0, Math.Min(position, Math.Max(0, Count - 1)));
			_scrollListener?.OnScrollStateChanged(this, ScrollState.TouchScroll);
			OnScrollStateChanged(ScrollState.TouchScroll);
			FirstVisiblePosition = position;
			_scrollListener?.OnScroll(this, position, Count - position, Count);
			OnScrolled(position, Count - position, Count);
			_scrollListener?.OnScrollStateChanged(this, ScrollState.Idle);
			OnScrollStateChanged(ScrollState.Idle);
		}

		public void SmoothScrollToPosition(int position) => ScrollToPosition(position);

		/// <summary>Scrolls the list's content by y pixels (nothing is animated here).</summary>
		public void ScrollListBy(int y) => ScrollBy(0, y);

		public void SmoothScrollBy(int distance, int duration) => ScrollListBy(distance);

		partial void OnScrolled(int firstVisibleItem, int visibleItemCount, int totalItemCount);

		partial void OnScrollStateChanged(ScrollState scrollState);

		public interface IOnScrollListener : IJavaObject
		{
			void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
		}
	}
}
