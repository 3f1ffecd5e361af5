// Stand-in for Xamarin.AndroidX.RecyclerView's AndroidX.RecyclerView.Widget.RecyclerView: a list view
// whose adapter makes and binds a view holder per item. On layout (and after the adapter says its data
// changed) it binds every item and holds the items' views as its children, so the host can read them;
// nothing is drawn or recycled for scrolling.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
	public partial class RecyclerView : ViewGroup
	{
		public const int ScrollStateIdle = 0;
		public const int ScrollStateDragging = 1;
		public const int ScrollStateSettling = 2;

		readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
		readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
		readonly List<ViewHolder> _holders = new List<ViewHolder>();
		Adapter _adapter;
		LayoutManager _layoutManager;
		ItemAnimator _itemAnimator;
		bool _itemsStale = true;

		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool HasFixedSize { get; set; }

		/// <summary>The adapter position scrolled to last.</summary>
		public int ScrolledToPosition { get; private set; }

		public Adapter GetAdapter() => _adapter;

		public virtual void SetAdapter(Adapter adapter)
		{
			_adapter?.Detach(this);
			_adapter = adapter;
			_adapter?.Attach(this);
			DataSetChanged();
		}

		public LayoutManager GetLayoutManager() => _layoutManager;

		public virtual void SetLayoutManager(LayoutManager layout)
		{
			if (_layoutManager != null)
			{
				_layoutManager.RecyclerView = null;
			}

			_layoutManager = layout;
			if (layout != null)
			{
				layout.RecyclerView = this;
			}

			RequestLayout();
		}

		public void SetItemAnimator(ItemAnimator animator) => _itemAnimator = animator;

		public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);

		public void RemoveItemDecoration(ItemDecoration decor) => _decorations.Remove(decor);

		public int ItemDecorationCount => _decorations.Count;

		public ItemDecoration GetItemDecorationAt(int index)
		{
			if (index < 0 || index >= _decorations.Count)
			{
				throw new Java.Lang.IndexOutOfBoundsException($"{index} is an invalid index for size {_decorations.Count}");
			}

			return _decorations[index];
		}

		public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

		public void RemoveOnScrollListener(OnScrollListener listener) => _scrollListeners.Remove(listener);

		public virtual void ScrollToPosition(int position)
		{
			ScrolledToPosition = position;
			foreach (var listener in _scrollListeners.ToArray())
			{
				listener.OnScrolled(this, 0, 0);
			}
		}

		internal void DataSetChanged()
		{
			_itemsStale = true;
			RequestLayout();
		}

		internal void ItemChanged(int position)
		{
			if (!_itemsStale && position >= 0 && position < _holders.Count)
			{
				_holders[position].BindingAdapterPosition = position;
				_adapter.OnBindViewHolder(_holders[position], position);
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			if (_itemsStale)
			{
				BindItems();
			}
		}

		void BindItems()
		{
			_itemsStale = false;
			foreach (var holder in _holders)
			{
				_adapter?.OnViewRecycled(holder);
			}

			_holders.Clear();
			RemoveAllViews();
			if (_adapter == null)
			{
				return;
			}

			for (var position = 0; position < _adapter.ItemCount; position++)
			{
				var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(position));
				holder.ItemViewType = _adapter.GetItemViewType(position);
				holder.BindingAdapterPosition = position;
				_adapter.OnBindViewHolder(holder, position);
				_holders.Add(holder);
				AddView(holder.ItemView, new LayoutParams(holder.ItemView.LayoutParameters ?? GenerateDefaultLayoutParams()) { ViewHolder = holder });
			}
		}

		public abstract partial class Adapter : Java.Lang.Object
		{
			readonly List<RecyclerView> _recyclerViews = new List<RecyclerView>();

			protected Adapter() { }
			protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

			public abstract int ItemCount { get; }

			public virtual int GetItemViewType(int position) => 0;

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public virtual void OnViewRecycled(Java.Lang.Object holder) { }

			public void NotifyDataSetChanged()
			{
				foreach (var recyclerView in _recyclerViews.ToArray())
				{
					recyclerView.DataSetChanged();
				}
			}

			public void NotifyItemChanged(int position)
			{
				foreach (var recyclerView in _recyclerViews.ToArray())
				{
					recyclerView.ItemChanged(position);
				}
			}

			internal void Attach(RecyclerView recyclerView) => _recyclerViews.Add(recyclerView);

			internal void Detach(RecyclerView recyclerView) => _recyclerViews.Remove(recyclerView);
		}

		public abstract partial class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView)
			{
				ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
			}

			protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

			public View ItemView { get; }

			public int ItemViewType { get; internal set; }

			/// <summary>The adapter position the holder was bound to last, -1 before that.</summary>
			public int BindingAdapterPosition { get; internal set; } = -1;
		}

		public abstract partial class LayoutManager : Java.Lang.Object
		{
			protected LayoutManager() { }
			protected LayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

			internal RecyclerView RecyclerView { get; set; }

			/// <summary>The number of items of the adapter of the list it lays out.</summary>
			public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;

			public int Height => RecyclerView?.Height ?? 0;

			/// <summary>Whether the list it lays out scrolls vertically.</summary>
			public virtual bool CanScrollVertically() => true;
		}

		public abstract partial class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }

			public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
		}

		public abstract partial class OnScrollListener : Java.Lang.Object
		{
			public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }

			public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
		}

		public abstract partial class ItemAnimator : Java.Lang.Object
		{
		}

		public abstract partial class OnFlingListener : Java.Lang.Object
		{
		}

		public partial class State : Java.Lang.Object
		{
			internal State(int itemCount)
			{
				ItemCount = itemCount;
			}

			public int ItemCount { get; }
		}

		public partial class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			internal ViewHolder ViewHolder { get; set; }

			public int ViewAdapterPosition => ViewHolder?.BindingAdapterPosition ?? -1;
		}
	}
}
