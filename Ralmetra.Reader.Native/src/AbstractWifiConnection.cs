/*
 * Tracks a Wi-Fi connection state, raises a change event and decides connectivity by pinging a
 * host. RefreshWifiState pings through checkConnection and assigns the result to WifiState, whose
 * setter hands it to fireWifiStateEvent to notify handlers and then store it. Subclasses supply
 * connecting and disconnecting.
 */
using System;
using System.Net.NetworkInformation;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Native
{
    public abstract class AbstractWifiConnection : IWifiConnection
    {
        protected WifiState state = WifiState.NOT_CONNECTED;

        protected AbstractWifiConnection()
        {
        }

        public abstract void connectWifi(string s, string p);
        public abstract void disconnect();

        public event WifiStatusChangedHandler OnWifiStateChanged;

        public virtual string ConnectedNetwork { get; protected set; }

        public virtual WifiState WifiState
        {
            get => state;
            // The setter never stores directly, so every assignment raises the event, even when
            // the state is unchanged.
            protected set => fireWifiStateEvent(value);
        }

        public virtual WifiState RefreshWifiState(string host)
        {
            WifiState = checkConnection(host);
            return WifiState;
        }

        protected virtual void fireWifiStateEvent(WifiState nextState)
        {
            var args = new WifiStatusEventArgs();
            args.curr = nextState;
            args.prev = state;

            // Handlers run before the field is updated, so reading WifiState inside a handler
            // still returns the previous state.
            OnWifiStateChanged?.Invoke(args);

            state = nextState;

            // Any state other than CONNECTED clears the network name.
            if (nextState != WifiState.CONNECTED) ConnectedNetwork = null;
        }


        protected virtual WifiState checkConnection(string host)
        {
            Log.Verbose(this, "checkConnection");
            try
            {
                var pinger = new Ping();
                // The ping waits at most 500 ms. Any status other than Success, or any exception,
                // is reported as NOT_CONNECTED.
                var reply = pinger.Send(host, 500);
                if (reply.Status == IPStatus.Success)
                {
                    return WifiState.CONNECTED;
                }

                Log.Verbose(this, "Ping to {1} failed: {0}", reply.Status, host);

                return WifiState.NOT_CONNECTED;
            }
            catch (Exception e)
            {
                Log.Warning(this, "Exception while trying to ping {1}: {0}", e.Message, host);

                return WifiState.NOT_CONNECTED;
            }
        }
        
    }
}
