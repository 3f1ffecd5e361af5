/*
 * Receives connectivity-change broadcasts through the download manager's base receiver and passes
 * each state change to the network state controller resolved from the IoC container.
 */
using Android.App;
using Android.Content;
using Daltevan.DownloadManager.Android;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Receivers
{
	[BroadcastReceiver(Name = "ralmetra.receivers.ConnectivityReceiver")]
	[IntentFilter(new[] { "android.net.conn.CONNECTIVITY_CHANGE" })]
	public class ConnectivityReceiver : ConnectivityStateBroadcastReceiver
	{
		public override void OnConnectivityStateChanged(ConnectivityStateChangedEventArgs e)
		{
			IoCContainer.Instance.Resolve<AudioServices.INetworkStateController>()
				.OnConnectivityStateChange(e);
		}
	}
}
