// Stand-in for Xamarin.AndroidX.Media's AndroidX.Media.Session.MediaButtonReceiver: the receiver an app
// declares for the media button broadcast. As the library does for an app whose media session lives in
// a MediaBrowserServiceCompat, it connects a media browser to the app's browser service (binding creates
// the service when it is not running; the host finds it by the action its manifest filter lists) and,
// once let in, hands the broadcast's key event to the service's media session, then disconnects. A
// broadcast without a key event is ignored.
using Android.Content;
using Android.Support.V4.Media;
using Android.Views;

namespace AndroidX.Media.Session
{
	public partial class MediaButtonReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			if (intent?.Action != Intent.ActionMediaButton || intent.GetParcelableExtra(Intent.ExtraKeyEvent) is not KeyEvent)
			{
				return;
			}

			var connection = new MediaButtonConnection(intent);
			connection.Browser = new MediaBrowserCompat(context.ApplicationContext ?? context, null, connection, null);
			connection.Browser.Connect();
		}

		sealed class MediaButtonConnection : MediaBrowserCompat.ConnectionCallback
		{
			readonly Intent _mediaButtonIntent;

			public MediaButtonConnection(Intent mediaButtonIntent) => _mediaButtonIntent = mediaButtonIntent;

			public MediaBrowserCompat Browser { get; set; }

			public override void OnConnected()
			{
				Browser.SessionToken.Session.DispatchMediaButton(_mediaButtonIntent);
				Browser.Disconnect();
			}
		}
	}
}
