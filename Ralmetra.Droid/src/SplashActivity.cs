using Android.App;
using Android.Content;
using Android.OS;

namespace Ralmetra.Droid
{
	/// <summary>
	/// The launcher's entry. It hands the intent it was started with (a launcher tap, an .epub to
	/// view, an app URL) on to MainActivity, which starts the app, and finishes. A screen that finds
	/// the app not initialized after a process restart starts the app again through Initialize.
	/// </summary>
	[Activity(Name = "ralmetra.activities.SplashActivity", Theme = "@style/MainTheme", MainLauncher = true, NoHistory = true)]
	public class SplashActivity : Activity
	{
		public static void Initialize(Activity activity, Intent intent)
		{
			var start = intent == null ? new Intent() : new Intent(intent);
			start.SetClass(activity, typeof(SplashActivity));
			activity.StartActivity(start);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			var main = new Intent(Intent);
			main.SetClass(this, typeof(MainActivity));
			StartActivity(main);
			Finish();
		}
	}
}
