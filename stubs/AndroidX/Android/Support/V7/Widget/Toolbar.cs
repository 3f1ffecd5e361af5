// Stand-in for the Support Library's Android.Support.V7.Widget.Toolbar: AndroidX's under its older name.
using Android.Content;

namespace Android.Support.V7.Widget
{
	public class Toolbar : AndroidX.AppCompat.Widget.Toolbar
	{
		public Toolbar(Context context) : base(context) { }
	}
}
