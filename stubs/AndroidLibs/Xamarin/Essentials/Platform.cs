// Stand-in for Xamarin.Essentials' Android Platform members (minimal, written by droid-os for 058):
// the application context and the activity in front, which Platform.Init and the host set.
using Android.App;
using Android.Content;

namespace Xamarin.Essentials
{
	public static partial class Platform
	{
		public static Context AppContext => Application.Context;

		public static Activity CurrentActivity { get; set; }

		public static void Init(Activity activity, Android.OS.Bundle bundle)
		{
			CurrentActivity = activity;
		}
	}
}
