// Stand-in for Xamarin.Essentials' Android AppInfo: the app's settings page is opened as Android
// opens it, with an intent for the package's details.
using Android.Content;

namespace Xamarin.Essentials
{
	public static class AppInfo
	{
		public static void ShowSettingsUI()
		{
			var context = Platform.AppContext;
			var settings = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", global::Android.Net.Uri.Parse("package:" + context.PackageName));
			settings.AddFlags(ActivityFlags.NewTask);
			context.StartActivity(settings);
		}
	}
}
