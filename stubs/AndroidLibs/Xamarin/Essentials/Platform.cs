// Stand-in for Xamarin.Essentials' Android Platform: the application context and the activity the
// app last initialised it with (the served package has no Android members).
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
	public static partial class Platform
	{
		static readonly ConcurrentDictionary<string, bool> _grantResults = new ConcurrentDictionary<string, bool>();
		static Context _appContext;

		public static Context AppContext
		{
			get => _appContext ?? Application.Context;
			private set => _appContext = value;
		}

		public static Activity CurrentActivity { get; private set; }

		public static void Init(Activity activity, Bundle bundle)
		{
			CurrentActivity = activity;
			AppContext = activity;
		}

		internal static bool IsGranted(string androidPermission)
			=> _grantResults.TryGetValue(androidPermission, out var granted) && granted;
	}
}
