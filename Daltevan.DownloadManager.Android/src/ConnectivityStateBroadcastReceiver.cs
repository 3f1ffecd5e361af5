/*
 * Listens for the connectivity-change broadcast, reads the active network at that moment and hands
 * it to an overridable hook. Register and Unregister must be called in pairs on the same context,
 * and subclasses react by overriding OnConnectivityStateChanged, whose base does nothing.
 */
using System;
using Android.Content;
using Android.Net;

namespace Daltevan.DownloadManager.Android
{
    public class ConnectivityStateBroadcastReceiver : BroadcastReceiver
    {
        public class ConnectivityStateChangedEventArgs : EventArgs
        {
            public NetworkInfo ActiveNetworkInfo { get; private set; }
            /// <summary>
            /// Both flags are false when no network is active, because the network info is then
            /// null.
            /// </summary>
            public bool IsConnected => ActiveNetworkInfo != null && ActiveNetworkInfo.IsConnected;
            public bool IsWifi => ActiveNetworkInfo != null && ActiveNetworkInfo.Type == ConnectivityType.Wifi;

            public ConnectivityStateChangedEventArgs(NetworkInfo activeNetworkInfo)
            {
                ActiveNetworkInfo = activeNetworkInfo;
            }
        }

        #region constructors

        /// <summary>
        /// The runtime uses this handle constructor when Java code creates the managed wrapper for
        /// an existing receiver.
        /// </summary>
        public ConnectivityStateBroadcastReceiver(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public ConnectivityStateBroadcastReceiver()
        {

        }
        #endregion

        #region implements BroadcastReceiver

        public override void OnReceive(Context context, Intent intent)
        {
            // Intents with any other action are ignored, so the hook only fires for connectivity
            // changes.
            if (intent.Action == global::Android.Net.ConnectivityManager.ConnectivityAction)
            {
                // The state is queried from ConnectivityManager when the broadcast arrives rather
                // than read from intent extras.
                var networkInfo = ConnectivityManager.FromContext(context).ActiveNetworkInfo;
                OnConnectivityStateChanged(new ConnectivityStateChangedEventArgs(networkInfo));
            }
        }

        public virtual void OnConnectivityStateChanged(ConnectivityStateChangedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Listens only for the connectivity action; Unregister must later be given the same
        /// context.
        /// </summary>
        public void Register(Context context)
        {
            context.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        public void Unregister(Context context)
        {
            context.UnregisterReceiver(this);
        }
    }
}
