// Stand-in for Mono.Android's Android.Widget.BaseAdapter (the older app's members): the list views showing it are
// told when its data changes; its drop-down rows are its rows; BaseAdapter<T> gives its item (when a Java object)
// as GetItem.
using System;
using Android.Views;

namespace Android.Widget
{
	public abstract partial class BaseAdapter
	{
		/// <summary>Told on NotifyDataSetChanged (the adapter views showing this adapter listen).</summary>
		internal event Action DataSetChanged;

		/// <summary>As Android's: the data are no longer valid; the views showing the adapter make their rows again.</summary>
		public virtual void NotifyDataSetInvalidated() => NotifyDataSetChanged();

		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

		public virtual bool HasStableIds => false;

		public virtual int ViewTypeCount => 1;

		public virtual int GetItemViewType(int position) => 0;

		public virtual bool IsEnabled(int position) => true;
	}

	public abstract partial class BaseAdapter<T>
	{
		public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
	}
}
