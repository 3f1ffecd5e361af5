// Stand-in for Xamarin.AndroidX.RecyclerView's LinearLayoutManager: lays a list out in one direction
// (only the direction is kept; nothing is measured); scrolling to a position goes to its list. The
// list shows its items from the one scrolled to last through its last one.
using Android.Content;

namespace AndroidX.RecyclerView.Widget
{
	public partial class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

		public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
		{
			Orientation = orientation;
			ReverseLayout = reverseLayout;
		}

		public int Orientation { get; set; }
		public bool ReverseLayout { get; set; }

		public void ScrollToPositionWithOffset(int position, int offset) => RecyclerView?.ScrollToPosition(position);

		public int FindFirstVisibleItemPosition() => ItemCount == 0 ? -1 : System.Math.Min(RecyclerView.ScrolledToPosition, ItemCount - 1);

		public int FindLastVisibleItemPosition() => ItemCount - 1;
	}
}
