// Stand-in for the GravitySnapHelper binding's Com.Github.Lordavel.Gravitysnaphelper.GravitySnapHelper:
// snaps a list's items to a gravity edge (kept; there is no fling here to snap).
using AndroidX.RecyclerView.Widget;

namespace Com.Github.Lordavel.Gravitysnaphelper
{
	public partial class GravitySnapHelper : SnapHelper
	{
		public GravitySnapHelper(int gravity, bool enableSnapLastItem)
		{
			Gravity = gravity;
			SnapLastItem = enableSnapLastItem;
		}

		public int Gravity { get; }
		public bool SnapLastItem { get; }
	}
}
