// Stand-in for Xamarin.AndroidX.Media's AndroidX.Media.Session.MediaButtonReceiver: the receiver a
// media button broadcast names; it hands the button to the app's MediaBrowserServiceCompat.
using Android.Content;

namespace AndroidX.Media.Session
{
	public partial class MediaButtonReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			MediaBrowserServiceCompat.Current?.DeliverMediaButton(intent);
		}
	}
}
