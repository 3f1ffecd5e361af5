/*
 * Wifi state model and connection contract: the current state, an explicit refresh against a host,
 * the connected network name, state-change events, and connect and disconnect.
 */
namespace Ralmetra.Reader.Native
{
	public enum WifiState
	{
		INTERFACE_DOWN,
		NOT_CONNECTED,
		SCANNING,
		SCANNED,
		CONNECTING,
		CONNECTED,
		// Spellings the callers use (Ralmetra.Reader.ControlFlow, Ralmetra.Reader.Sync).
		Disabled = INTERFACE_DOWN,
		Started = SCANNING,
		Disconnected = NOT_CONNECTED,
		Connected = CONNECTED
	 }

	public delegate void WifiStatusChangedHandler(WifiStatusEventArgs args);

	public interface IWifiConnection
	{
		WifiState WifiState { get; }
		WifiState RefreshWifiState(string host);
		string ConnectedNetwork { get; }
		event WifiStatusChangedHandler OnWifiStateChanged;
		void connectWifi(string ssid, string pass);
		void disconnect();
	}
}
