// Stand-in for Xamarin.Forms.Platform.Android's ViewExtensions: takes a view out of its parent, and
// gives a view without an id one of its own.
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

		// A view with no id (none set, or Android's NO_ID, -1) gets a generated one.
		public static void EnsureId(this AView view)
		{
			if (view.Id <= 0)
				view.Id = AView.GenerateViewId();
		}
	}
}
