// Stand-in for Mono.Android's Android.Views.ViewConfiguration: the touch distances of the context's screen.
using Android.Content;

namespace Android.Views
{
	public partial class ViewConfiguration : Java.Lang.Object
	{
		const int TouchSlopDp = 8;

		ViewConfiguration(float density) { ScaledTouchSlop = (int)(TouchSlopDp * density + 0.5f); }

		public int ScaledTouchSlop { get; }

		public static ViewConfiguration Get(Context context) =>
			new ViewConfiguration(context?.Resources?.DisplayMetrics?.Density ?? 1f);
	}
}
