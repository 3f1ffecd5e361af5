// Stand-in for Mono.Android's Android.Views.ViewConfiguration (the older app's members): the fling velocity and paging
// slop at the screen's density (Android's 50 dp/s and 16 dp).
using Android.Content;

namespace Android.Views
{
	public partial class ViewConfiguration
	{
		public int ScaledMinimumFlingVelocity => (int)(50 * ScaledTouchSlop / (float)TouchSlopDp + 0.5f);

		public int ScaledPagingTouchSlop => ScaledTouchSlop * 2;
	}
}
