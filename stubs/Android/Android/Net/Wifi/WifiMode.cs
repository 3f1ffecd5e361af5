// Stand-in for Mono.Android's Android.Net.Wifi.WifiMode.
namespace Android.Net.Wifi
{
	public enum WifiMode
	{
		Full = 1,
		ScanOnly = 2,
		FullHighPerf = 3,
		FullLowLatency = 4,
	}
}
