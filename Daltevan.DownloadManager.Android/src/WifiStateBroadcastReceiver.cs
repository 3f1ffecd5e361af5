/*
 * Listens for the Wi-Fi state broadcast and passes the current Wi-Fi connection, enabled flag and
 * state to an overridable hook. The receiver is attached with Register and detached with
 * Unregister on the same context. Subclasses act by overriding OnWifiStateChanged, since the base
 * does nothing.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;

namespace Daltevan.DownloadManager.Android
{
    public class WifiStateBroadcastReceiver : BroadcastReceiver
    {
        public class WifiStateChangedEventArgs : EventArgs
        {
            public WifiInfo CurrentConnectionInfo { get; private set; }
            public bool IsWifiEnabled { get; private set; }
            public WifiState State { get; private set; }

            public WifiStateChangedEventArgs(WifiInfo currentConnectionInfo, bool isWifiEnabled, WifiState state)
            {
                CurrentConnectionInfo = currentConnectionInfo;
                IsWifiEnabled = isWifiEnabled;
                State = state;
            }
        }

        #region constructors

        /// <summary>
        /// The runtime uses this handle constructor when Java code creates the managed wrapper for
        /// an existing receiver.
        /// </summary>
        public WifiStateBroadcastReceiver(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public WifiStateBroadcastReceiver()
        {

        }

        #endregion

        #region implements BroadcastReceiver

        public override void OnReceive(Context context, Intent intent)
        {
            // Intents with any other action are ignored, so the hook only fires for Wi-Fi state
            // changes.
            if (intent.Action == WifiManager.WifiStateChangedAction)
            {
                var wifiManager = WifiManager.FromContext(context);
                // All three values are read from WifiManager when the broadcast arrives, not from
                // intent extras.
                OnWifiStateChanged(new WifiStateChangedEventArgs(wifiManager.ConnectionInfo, wifiManager.IsWifiEnabled, wifiManager.WifiState));
            }
        }

        public virtual void OnWifiStateChanged(WifiStateChangedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Listens only for the Wi-Fi state action; Unregister must later be given the same
        /// context.
        /// </summary>
        public void Register(Context context)
        {
            context.RegisterReceiver(this, new IntentFilter(WifiManager.WifiStateChangedAction));
        }

        public void Unregister(Context context)
        {
            context.UnregisterReceiver(this);
        }
    }
}
