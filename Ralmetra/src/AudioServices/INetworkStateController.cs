/*
 * Receives connectivity changes reported by the download manager's broadcast receiver.
 */
using Daltevan.DownloadManager.Android;

namespace Ralmetra.AudioServices
{
    public interface INetworkStateController
    {
        void OnConnectivityStateChange(ConnectivityStateBroadcastReceiver.ConnectivityStateChangedEventArgs state);
    }
}
