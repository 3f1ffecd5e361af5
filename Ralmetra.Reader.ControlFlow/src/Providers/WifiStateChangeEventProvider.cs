using Ralmetra.Reader.Native;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Public;
using Ralmetra.Core.Utils.Diag;


namespace Ralmetra.Reader.ControlFlow.Providers
{
    class WifiStateChangeEventProvider : EventProvider
    {

        #region constructors
        /// <summary>
        /// Constructor simply hooks to the Native code event raised when wifi state changes.
        /// </summary>
        internal WifiStateChangeEventProvider()
        {
            // Subscribes for the lifetime of the platform connection; there is no unsubscribe.
            Platform.Instance.WifiConnection.OnWifiStateChanged +=
                      new WifiStatusChangedHandler(WifiConnection_OnWifiStateChanged);
        }
        #endregion

        #region private methods
        /// <summary>
        /// WifiConnection_OnWifiStateChanged method hook. Raises the WifiStatusChange event, to be dispatched to the handlers.
        /// </summary>
        /// <param name="args"></param>
		private void WifiConnection_OnWifiStateChanged(WifiStatusEventArgs args)
        {
			Log.Verbose(this, "wifi state change: {0} -> {1}", args.prev, args.curr);
			// Native states other than these three fire no event.
			switch (args.curr)
			{
				case WifiState.Disconnected:
					fireEvent(new WifiStateChangeEvent(WifiStateChangeEvent.ChangeType.Disconnected));
					break;
				// The native Started state is published as Shutdown.
				case WifiState.Started:
					fireEvent(new WifiStateChangeEvent(WifiStateChangeEvent.ChangeType.Shutdown));
					break;
				case WifiState.Connected:
					fireEvent(new WifiStateChangeEvent(WifiStateChangeEvent.ChangeType.Connected));
					break;
			}


		}

		private void fireEvent(WifiStateChangeEvent ev)
		{
			// With no subscriber the event is dropped silently.
			if (this.PushEvent != null)
				PushEvent(ev);
		}
        #endregion
    }
}
