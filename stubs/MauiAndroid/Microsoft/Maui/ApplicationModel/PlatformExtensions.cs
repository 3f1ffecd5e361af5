// Stand-in for the net-android members of MAUI's Microsoft.Maui.ApplicationModel.Platform: the
// activity in front, set by Init (as the head calls it for Xamarin.Essentials) from the activity.
using Android.App;
using Android.OS;

namespace Microsoft.Maui.ApplicationModel
{
	public static class PlatformExtensions
	{
		static Activity _currentActivity;

		extension(Platform)
		{
			public static Activity CurrentActivity => _currentActivity;

			public static void Init(Activity activity, Bundle bundle) => _currentActivity = activity;
		}
	}
}
