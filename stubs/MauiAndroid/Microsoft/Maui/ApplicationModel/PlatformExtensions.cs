// Stand-in for the net-android members of MAUI's Microsoft.Maui.ApplicationModel.Platform: the
// activity in front, set by Init from an activity, or followed from Init(application) on through the
// application's activity lifecycle callbacks (as a MAUI application starts it).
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

			public static void Init(Application application) => application.RegisterActivityLifecycleCallbacks(new CurrentActivityTracker());
		}

		sealed class CurrentActivityTracker : Java.Lang.Object, Application.IActivityLifecycleCallbacks
		{
			public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => _currentActivity = activity;

			public void OnActivityResumed(Activity activity) => _currentActivity = activity;

			public void OnActivityDestroyed(Activity activity)
			{
				if (_currentActivity == activity)
					_currentActivity = null;
			}

			public void OnActivityPaused(Activity activity)
			{
			}

			public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
			{
			}

			public void OnActivityStarted(Activity activity)
			{
			}

			public void OnActivityStopped(Activity activity)
			{
			}
		}
	}
}
