// Stand-in for the Support Library's Android.Support.V7.Widget.LinearLayoutManager: AndroidX's under its older name.
using Android.Content;

namespace Android.Support.V7.Widget
{
	public class LinearLayoutManager : AndroidX.RecyclerView.Widget.LinearLayoutManager
	{
		public LinearLayoutManager(Context context) : base(context) { }
		public LinearLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { }

		// Nothing is measured: every row laid out counts as wholly visible.
		public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();

		public int FindLastCompletelyVisibleItemPosition() => FindLastVisibleItemPosition();
	}
}
