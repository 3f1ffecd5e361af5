// Stand-in for Xamarin.AndroidX.RecyclerView's SnapHelper: snaps a list's scrolling to an item; here it
// only keeps the list it was attached to (there is no fling to snap).
namespace AndroidX.RecyclerView.Widget
{
	public abstract partial class SnapHelper : RecyclerView.OnFlingListener
	{
		public RecyclerView AttachedRecyclerView { get; private set; }

		public virtual void AttachToRecyclerView(RecyclerView recyclerView) => AttachedRecyclerView = recyclerView;
	}
}
