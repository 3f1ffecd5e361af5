// Stand-in for Xamarin.Google.Android.Material's TabLayout: a row of tabs laid out as Material does (a
// strip as the only child, one TabView per tab holding the tab's text view). Tapping a tab's view selects
// it and raises TabSelected.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Google.Android.Material.Tabs
{
	public partial class TabLayout : HorizontalScrollView
	{
		public const int ModeScrollable = 0;
		public const int ModeFixed = 1;

		readonly List<Tab> _tabs = new List<Tab>();
		readonly LinearLayout _strip;

		public TabLayout(Context context) : base(context)
		{
			_strip = new LinearLayout(context);
			AddView(_strip);
		}

		public int TabMode { get; set; } = ModeFixed;

		public int TabCount => _tabs.Count;

		public int SelectedTabPosition { get; private set; } = -1;

		public int TabTextColor { get; private set; }

		public int SelectedTabTextColor { get; private set; }

		public event EventHandler<TabSelectedEventArgs> TabSelected;

		public Tab NewTab() => new Tab(this);

		public void AddTab(Tab tab)
		{
			tab.Position = _tabs.Count;
			_tabs.Add(tab);
			_strip.AddView(tab.View);
			if (SelectedTabPosition < 0)
			{
				tab.Select();
			}
		}

		public void RemoveAllTabs()
		{
			_tabs.Clear();
			_strip.RemoveAllViews();
			SelectedTabPosition = -1;
		}

		public void SetTabTextColors(int normalColor, int selectedColor)
		{
			TabTextColor = normalColor;
			SelectedTabTextColor = selectedColor;
		}

		internal void Select(Tab tab)
		{
			if (tab.Position == SelectedTabPosition)
			{
				return;
			}

			SelectedTabPosition = tab.Position;
			TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
		}

		public partial class Tab : Java.Lang.Object
		{
			readonly TabLayout _parent;
			readonly TextView _text;

			internal Tab(TabLayout parent)
			{
				_parent = parent;
				View = new TabView(parent.Context);
				_text = new TextView(parent.Context);
				View.AddView(_text);
				View.Click += (sender, args) => Select();
			}

			public TabView View { get; }

			public int Position { get; internal set; } = -1;

			public string Text => _text.Text;

			public Tab SetText(string text)
			{
				_text.Text = text;
				return this;
			}

			public void Select() => _parent.Select(this);
		}

		public partial class TabView : LinearLayout
		{
			public TabView(Context context) : base(context) { }
		}

		public partial class TabSelectedEventArgs : EventArgs
		{
			public TabSelectedEventArgs(Tab tab)
			{
				Tab = tab;
			}

			public Tab Tab { get; }
		}
	}
}
