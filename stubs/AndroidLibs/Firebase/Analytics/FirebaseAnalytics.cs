// Stand-in for Xamarin.Firebase.Analytics' Firebase.Analytics.FirebaseAnalytics: keeps the events logged
// and the current screen; nothing is sent.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public sealed partial class FirebaseAnalytics : Java.Lang.Object
	{
		static FirebaseAnalytics _instance;

		readonly List<KeyValuePair<string, Bundle>> _events = new List<KeyValuePair<string, Bundle>>();

		FirebaseAnalytics() { }

		public static FirebaseAnalytics GetInstance(Context context) => _instance ??= new FirebaseAnalytics();

		public IReadOnlyList<KeyValuePair<string, Bundle>> LoggedEvents => _events;

		public string CurrentScreen { get; private set; }

		public void LogEvent(string name, Bundle parameters)
		{
			lock (_events)
			{
				_events.Add(new KeyValuePair<string, Bundle>(name, parameters));
			}
		}

		public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride)
		{
			CurrentScreen = screenName;
		}
	}
}
