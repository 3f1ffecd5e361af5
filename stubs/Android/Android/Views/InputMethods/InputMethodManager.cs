// Stand-in for Mono.Android's Android.Views.InputMethods.InputMethodManager: keeps whether the soft
// keyboard is shown and for which view.
using Android.OS;

namespace Android.Views.InputMethods
{
	public sealed partial class InputMethodManager : Java.Lang.Object
	{
		public View ServedView { get; private set; }
		public bool IsAcceptingText => ServedView != null;

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			if (view == null || view.WindowToken == null)
				return false;
			ServedView = view;
			return true;
		}

		/// <summary>Hides the keyboard when it serves a view of that window.</summary>
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			if (ServedView == null || windowToken == null || ServedView.WindowToken != windowToken)
				return false;
			ServedView = null;
			return true;
		}
	}
}
