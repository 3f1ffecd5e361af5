// Stand-in for Xamarin.Essentials' Android Platform members (the served package has none): the
// application context, the activity in front (set by Init, then followed through the application's
// activity lifecycle callbacks, as Essentials does), and the answers to permission requests that
// reached the app.
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
	public static partial class Platform
	{
		static readonly ConcurrentDictionary<string, bool> _grantResults = new ConcurrentDictionary<string, bool>();
		static Application _trackedApplication;

		public static Context AppContext => Application.Context;

		public static Activity CurrentActivity { get; set; }

		public static void Init(Activity activity, Bundle bundle)
		{
			CurrentActivity = activity;
			var application = activity.Application;
			if (application != null && application != _trackedApplication)
			{
				_trackedApplication = application;
				application.RegisterActivityLifecycleCallbacks(new CurrentActivityTracker());
			}
		}

		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
			{
				_grantResults[permissions[i]] = grantResults[i] == Permission.Granted;
			}
		}

		internal static bool IsGranted(string androidPermission)
			=> _grantResults.TryGetValue(androidPermission, out var granted) && granted;

		sealed class CurrentActivityTracker : Java.Lang.Object, Application.IActivityLifecycleCallbacks
		{
			public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => CurrentActivity = activity;

			public void OnActivityResumed(Activity activity) => CurrentActivity = activity;

			public void OnActivityDestroyed(Activity activity)
			{
				if (CurrentActivity == activity)
				{
					CurrentActivity = null;
				}
			}

			public void OnActivityPaused(Activity activity) { }
			public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }
			public void OnActivityStarted(Activity activity) { }
			public void OnActivityStopped(Activity activity) { }
		}
	}
}
