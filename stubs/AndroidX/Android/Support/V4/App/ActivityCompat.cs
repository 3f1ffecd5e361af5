// Stand-in for the Support Library's Android.Support.V4.App.ActivityCompat: runtime permission requests go to the
// activity's own request (the host answers them); no rationale is shown before a first request.
using Android.App;

namespace Android.Support.V4.App
{
	public class ActivityCompat : Java.Lang.Object
	{
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
			activity.RequestPermissions(permissions, requestCode);

		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

		public static void FinishAffinity(Activity activity) => activity.FinishAffinity();
	}
}
