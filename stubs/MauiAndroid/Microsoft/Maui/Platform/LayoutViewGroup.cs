// Stand-in for MAUI's net-android LayoutViewGroup: the view group of a MAUI layout; its children
// fill it.
using Android.Content;
using Android.Views;

namespace Microsoft.Maui.Platform
{
	public class LayoutViewGroup : ViewGroup
	{
		public LayoutViewGroup(Context context) : base(context)
		{
		}

		public ICrossPlatformLayout CrossPlatformLayout { get; set; }

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (var i = 0; i < ChildCount; i++)
				GetChildAt(i).Layout(0, 0, r - l, b - t);
		}
	}
}
