// Stand-in for Material's BottomNavigationMenu: the items of a bottom bar; one item at a time is checked.
using System.Collections.Generic;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Views;

namespace Google.Android.Material.BottomNavigation
{
	public class BottomNavigationMenu : Java.Lang.Object, IMenu
	{
		readonly List<Item> _items = new List<Item>();

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new Item(this, itemId, order, title);
			_items.Add(item);
			return item;
		}

		public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

		public IMenuItem GetItem(int index) => _items[index];

		public int Size() => _items.Count;

		public void Clear() => _items.Clear();

		internal IMenuItem CheckedItem => _items.FirstOrDefault(i => i.IsChecked);

		void Check(Item item)
		{
			foreach (var other in _items)
				other.IsChecked = other == item;
		}

		public class Item : Java.Lang.Object, IMenuItem
		{
			readonly BottomNavigationMenu _menu;

			internal Item(BottomNavigationMenu menu, int itemId, int order, string title)
			{
				_menu = menu;
				ItemId = itemId;
				Order = order;
				TitleFormatted = title;
			}

			public int ItemId { get; }

			public int Order { get; }

			public string TitleFormatted { get; }

			public bool IsChecked { get; internal set; }

			public int IconResId { get; private set; }

			public Drawable Icon { get; private set; }

			public IMenuItem SetIcon(int iconRes)
			{
				IconResId = iconRes;
				return this;
			}

			public IMenuItem SetIcon(Drawable icon)
			{
				Icon = icon;
				return this;
			}

			public IMenuItem SetChecked(bool @checked)
			{
				if (@checked)
					_menu.Check(this);
				else
					IsChecked = false;
				return this;
			}
		}
	}
}
