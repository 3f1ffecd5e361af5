// Stand-in for Xamarin.Forms.Platform.Android's ViewExtensions: takes a view out of its parent.
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public static class ViewExtensions
	{
		public static void RemoveFromParent(this AView view)
		{
			if (view?.Parent is ViewGroup parent)
				parent.RemoveView(view);
		}
	}
}
