// Stand-in for Mono.Android's Android.Widget.AdapterView (the older app's members): the adapter it shows, the
// selected item, and the item click/selection events with their listeners (a front end's tap calls PerformItemClick).
using System;
using Android.Views;

namespace Android.Widget
{
	public abstract partial class AdapterView
	{
		public const int InvalidPosition = -1;

		IOnItemClickListener _itemClickListener;

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public event EventHandler<NothingSelectedEventArgs> NothingSelected;

		public virtual IAdapter RawAdapter { get; set; }

		public int SelectedItemPosition { get; private set; } = InvalidPosition;

		public virtual Java.Lang.Object SelectedItem => SelectedItemPosition < 0 ? null : RawAdapter?.GetItem(SelectedItemPosition);

		public void SetOnItemClickListener(IOnItemClickListener listener) => _itemClickListener = listener;

		public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);

		/// <summary>The position of the item whose view is view or holds it; InvalidPosition when it is none of the items'.</summary>
		public int GetPositionForView(View view)
		{
			for (var current = view; current != null; current = current.Parent as View)
			{
				if (current.Parent == this)
					return IndexOfChild(current);
			}
			return InvalidPosition;
		}

		/// <summary>A tap on the item at position: its click listener and ItemClick hear it.</summary>
		public virtual bool PerformItemClick(View view, int position, long id)
		{
			var handled = false;
			if (_itemClickListener != null)
			{
				_itemClickListener.OnItemClick(this, view, position, id);
				handled = true;
			}
			if (ItemClick != null)
			{
				ItemClick(this, new ItemClickEventArgs(this, view, position, id));
				handled = true;
			}
			return handled;
		}

		/// <summary>Selects the item at position (InvalidPosition selects nothing) and tells ItemSelected or NothingSelected.</summary>
		public virtual void SetSelection(int position)
		{
			SelectedItemPosition = position;
			if (position < 0)
				NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
			else
				ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, RawAdapter?.GetItemId(position) ?? position));
		}

		public bool PerformItemLongClick(View view, int position, long id)
		{
			var args = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick?.Invoke(this, args);
			return ItemLongClick != null && args.Handled;
		}

		public interface IOnItemClickListener : Android.Runtime.IJavaObject
		{
			void OnItemClick(AdapterView parent, View view, int position, long id);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
			{
				Handled = handled;
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class NothingSelectedEventArgs : EventArgs
		{
			public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }

			public AdapterView Parent { get; }
		}
	}
}
