using Android.Content;

namespace Ralmetra.Controls
{
	/// <summary>
	/// A grid layout for a list that does not scroll itself (the start page's shelves on tablets, inside a
	/// scrolling page), as ScrollDisabledGridView is for grids.
	/// </summary>
	public class ScrollDisabledGridLayoutManager : AndroidX.RecyclerView.Widget.GridLayoutManager
	{
		public ScrollDisabledGridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout)
			: base(context, spanCount, orientation, reverseLayout)
		{
		}

		public override bool CanScrollVertically() => false;
	}
}
