// Stand-in for Mono.Android's Android.Widget.ArrayAdapter and ArrayAdapter<T>: an adapter over a list of objects;
// each row is the layout it was given, a text view showing the item's text (ToString).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
	public partial class ArrayAdapter : BaseAdapter
	{
		readonly IList _objects;
		readonly int _resource;

		public ArrayAdapter(Context context, int resource, IList objects)
		{
			Context = context;
			_resource = resource;
			_objects = objects ?? new List<object>();
		}

		protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; }

		public override int Count => _objects.Count;

		// A plain string item comes back wrapped, as Java's adapter hands out a java.lang.String.
		public override Java.Lang.Object GetItem(int position) => _objects[position] as Java.Lang.Object ?? (_objects[position] is string text ? new Java.Lang.String(text) : null);

		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent) =>
			ArrayAdapterRows.Row(Context, _resource, convertView, parent, _objects[position]);
	}

	public partial class ArrayAdapter<T> : BaseAdapter<T>
	{
		readonly List<T> _objects;
		readonly int _resource;

		public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<T>()) { }

		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
		{
			Context = context;
			_resource = textViewResourceId;
			_objects = new List<T>(objects ?? new List<T>());
		}

		protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; }

		public override int Count => _objects.Count;

		public override T this[int position] => _objects[position];

		public new T GetItem(int position) => _objects[position];

		public override long GetItemId(int position) => position;

		public void Add(T @object)
		{
			_objects.Add(@object);
			NotifyDataSetChanged();
		}

		public void Clear()
		{
			_objects.Clear();
			NotifyDataSetChanged();
		}

		public override View GetView(int position, View convertView, ViewGroup parent) =>
			ArrayAdapterRows.Row(Context, _resource, convertView, parent, _objects[position]);
	}

	static class ArrayAdapterRows
	{
		/// <summary>The row layout (reused when given), its text view showing the item's text.</summary>
		internal static View Row(Context context, int resource, View convertView, ViewGroup parent, object item)
		{
			var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
			var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
			if (text != null)
				text.Text = item?.ToString();
			return view;
		}
	}
}
