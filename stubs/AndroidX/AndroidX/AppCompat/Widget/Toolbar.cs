// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.Widget.Toolbar: an action bar view (the
// head names the type only).
using Android.Content;

namespace AndroidX.AppCompat.Widget
{
	public partial class Toolbar : Android.Views.ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
	}
}
