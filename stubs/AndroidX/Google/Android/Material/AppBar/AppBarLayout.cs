// Stand-in for Xamarin.Google.Android.Material's Google.Android.Material.AppBar.AppBarLayout (the head
// imports the namespace only).
using Android.Content;

namespace Google.Android.Material.AppBar
{
	public partial class AppBarLayout : global::Android.Widget.LinearLayout
	{
		public AppBarLayout(Context context) : base(context) { }
	}
}
