// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.View.ViewCompat: hands on to the view.
namespace AndroidX.Core.View
{
	public partial class ViewCompat : Java.Lang.Object
	{
		public static void SetElevation(Android.Views.View view, float elevation) => view.Elevation = elevation;
	}
}
