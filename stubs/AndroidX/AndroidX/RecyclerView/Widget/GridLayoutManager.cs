// Stand-in for Xamarin.AndroidX.RecyclerView's GridLayoutManager: a list laid out in a number of columns,
// with a lookup saying how many columns an item takes.
using Android.Content;

namespace AndroidX.RecyclerView.Widget
{
	public partial class GridLayoutManager : LinearLayoutManager
	{
		public GridLayoutManager(Context context, int spanCount) : base(context)
		{
			SpanCount = spanCount;
		}

		public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
		{
			SpanCount = spanCount;
		}

		public int SpanCount { get; set; }

		SpanSizeLookup _spanSizeLookup;

		public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) => _spanSizeLookup = spanSizeLookup;

		public abstract partial class SpanSizeLookup : Java.Lang.Object
		{
			public abstract int GetSpanSize(int position);
		}
	}
}
