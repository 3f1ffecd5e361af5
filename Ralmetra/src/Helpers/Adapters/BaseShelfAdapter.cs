/*
 * Serves as the abstract base for shelf adapters and adds event-argument types that carry the
 * tapped ShelfItem; the cover and close variants differ only in type, so handlers can tell the two
 * actions apart.
 */
using System;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Fragments;
using Ralmetra.Model.Shelf;

namespace Ralmetra.Helpers.Adapters
{
	public abstract class BaseShelfAdapter<T> : global::Android.Widget.BaseAdapter<T>
	{
		public abstract class BaseEventArgs : EventArgs
		{
			public ShelfItem Item { get; protected set; }

			public BaseEventArgs(ShelfItem item)
			{
				this.Item = item;
			}
		}

		public class CoverClickEventArgs : BaseEventArgs
		{
			public CoverClickEventArgs(ShelfItem item) : base(item)
			{
			}
		}

		public class CloseClickEventArgs : BaseEventArgs
		{
			public CloseClickEventArgs(ShelfItem item) : base (item)
			{
			}
		}
	}
}
