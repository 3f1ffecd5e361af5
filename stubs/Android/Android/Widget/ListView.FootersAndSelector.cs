// Stand-in for Mono.Android's Android.Widget.ListView and AbsListView (the older app's members): footer views below
// the items, the selector, selection from the top and the last visible position (every item counts as visible).
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
	public partial class ListView
	{
		readonly System.Collections.Generic.List<View> _footers = new System.Collections.Generic.List<View>();

		public int FooterViewsCount => _footers.Count;

		public void AddFooterView(View v) => _footers.Add(v);

		public bool RemoveFooterView(View v) => _footers.Remove(v);

		public void SetSelectionFromTop(int position, int y) => ScrollToPosition(position);
	}

	public abstract partial class AbsListView
	{
		public int LastVisiblePosition => Count - 1;

		public Drawable Selector { get; set; }

		public bool DrawSelectorOnTop { get; private set; }

		public void SetDrawSelectorOnTop(bool onTop) => DrawSelectorOnTop = onTop;
	}
}
