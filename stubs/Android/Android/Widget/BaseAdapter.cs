// Stand-in for Mono.Android's Android.Widget.BaseAdapter (and BaseAdapter<T>): the items a list view
// shows; the adapter counts the data-set changes it is told of (nothing redraws here).
using System;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		protected BaseAdapter() { }
		protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual bool IsEmpty => Count == 0;

		/// <summary>How often the adapter was told that its data changed.</summary>
		public int DataSetChangedCount { get; private set; }

		public virtual void NotifyDataSetChanged()
		{
			DataSetChangedCount++;
			DataSetChanged?.Invoke();
		}
	}

	public abstract partial class BaseAdapter<T> : BaseAdapter
	{
		protected BaseAdapter() { }
		protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract T this[int position] { get; }
	}
}
