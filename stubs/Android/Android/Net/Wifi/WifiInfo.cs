// Stand-in for Mono.Android's Android.Net.Wifi.WifiInfo: the current Wi-Fi connection.
namespace Android.Net.Wifi
{
	public partial class WifiInfo : Java.Lang.Object
	{
		internal WifiInfo(bool connected)
		{
			SSID = connected ? "\"AndroidHost\"" : "<unknown ssid>";
			NetworkId = connected ? 0 : -1;
		}

		public string SSID { get; }
		public int NetworkId { get; }
	}
}
