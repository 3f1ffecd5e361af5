// Stand-in for Mono.Android's Android.Widget.AbsListView (the older app's members): a list showing an adapter holds
// one child view per item (made by the adapter's GetView, again when the adapter's data changes); its scroll events.
using System;
using Android.Views;

namespace Android.Widget
{
	public abstract partial class AbsListView
	{
		IListAdapter _adapter;

		public event EventHandler<ScrollEventArgs> Scroll;

		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

		public override IAdapter RawAdapter
		{
			get => _adapter;
			set => SetListAdapter(value as IListAdapter);
		}

		public virtual IListAdapter Adapter
		{
			get => _adapter;
			set => SetListAdapter(value);
		}

		void SetListAdapter(IListAdapter adapter)
		{
			if (_adapter is BaseAdapter old)
				old.DataSetChanged -= Populate;
			_adapter = adapter;
			if (_adapter is BaseAdapter added)
				added.DataSetChanged += Populate;
			Populate();
		}

		/// <summary>One child per item, each made by the adapter (given the view it made for that position before).</summary>
		void Populate()
		{
			var previous = new View[ChildCount];
			for (var i = 0; i < previous.Length; i++)
				previous[i] = GetChildAt(i);
			RemoveAllViews();
			if (_adapter == null)
				return;
			for (var position = 0; position < _adapter.Count; position++)
			{
				var view = _adapter.GetView(position, position < previous.Length ? previous[position] : null, this);
				if (view != null)
				{
					view.Parent?.RemoveView(view);
					AddView(view);
				}
			}
		}

		public virtual int Count => _adapter?.Count ?? ChildCount;

		/// <summary>Tells Scroll and ScrollStateChanged as the list scrolls (ScrollToPosition).</summary>
		partial void OnScrolled(int firstVisibleItem, int visibleItemCount, int totalItemCount)
			=> Scroll?.Invoke(this, new ScrollEventArgs(this, firstVisibleItem, visibleItemCount, totalItemCount));

		partial void OnScrollStateChanged(ScrollState scrollState)
			=> ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, scrollState));

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
			{
				View = view;
				FirstVisibleItem = firstVisibleItem;
				VisibleItemCount = visibleItemCount;
				TotalItemCount = totalItemCount;
			}

			public AbsListView View { get; }
			public int FirstVisibleItem { get; }
			public int VisibleItemCount { get; }
			public int TotalItemCount { get; }
		}

		public class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
			{
				View = view;
				ScrollState = scrollState;
			}

			public AbsListView View { get; }
			public ScrollState ScrollState { get; }
		}
	}
}
