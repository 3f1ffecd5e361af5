// Stand-in for Xamarin.Firebase.Crashlytics' Firebase.Crashlytics.FirebaseCrashlytics: keeps the log
// lines and the user id; nothing is sent.
using System.Collections.Generic;

namespace Firebase.Crashlytics
{
	public sealed partial class FirebaseCrashlytics : Java.Lang.Object
	{
		readonly List<string> _log = new List<string>();

		FirebaseCrashlytics() { }

		public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

		public IReadOnlyList<string> LogLines => _log;

		public string UserId { get; private set; }

		public void Log(string message)
		{
			lock (_log)
			{
				_log.Add(message);
			}
		}

		public void SetUserId(string identifier) => UserId = identifier;
	}
}
