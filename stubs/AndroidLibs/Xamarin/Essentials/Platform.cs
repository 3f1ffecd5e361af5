// Stand-in for Xamarin.Essentials' Android Platform members (the served package has none): the
// application context, the activity in front (Platform.Init and the host set it), and the answers to
// permission requests that reached the app.
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Xamarin.Essentials
{
	public static partial class Platform
	{
		static readonly ConcurrentDictionary<string, bool> _grantResults = new ConcurrentDictionary<string, bool>();

		public static Context AppContext => Application.Context;

		public static Activity CurrentActivity { get; set; }

		public static void Init(Activity activity, global::Android.OS.Bundle bundle)
		{
			CurrentActivity = activity;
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
	}
}
