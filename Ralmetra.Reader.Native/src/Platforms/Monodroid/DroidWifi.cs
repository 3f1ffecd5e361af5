/*
 * Stub Wifi connection: starts and disconnects as NOT_CONNECTED, ignores connect requests, and
 * reports every host check as CONNECTED.
 */
using System;

namespace Ralmetra.Reader.Native.Platforms.Monodroid {

    internal class DroidWifi : AbstractWifiConnection {
		public DroidWifi() {
			WifiState = WifiState.NOT_CONNECTED;
		}
		public override void disconnect () {
			WifiState = WifiState.NOT_CONNECTED;
		}

		public override void connectWifi (String s, String p) {
		}

		protected override WifiState checkConnection (string host) {
			return WifiState.CONNECTED;
		}
	}
}
