// Stand-in for the Support Library's Android.Support.V7.Widget.StaggeredGridLayoutManager: a list laid out in a number
// of columns (or rows) whose items may differ in size (only the span count and direction are kept; nothing is measured).
namespace Android.Support.V7.Widget
{
	public class StaggeredGridLayoutManager : AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		public StaggeredGridLayoutManager(int spanCount, int orientation)
		{
			SpanCount = spanCount;
			Orientation = orientation;
		}

		public int SpanCount { get; set; }
		public int Orientation { get; set; }

		public override bool CanScrollVertically() => Orientation == Vertical;
	}
}
