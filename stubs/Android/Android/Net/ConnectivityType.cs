// Stand-in for Mono.Android's Android.Net.ConnectivityType.
namespace Android.Net
{
	public enum ConnectivityType
	{
		Mobile = 0,
		Wifi = 1,
		Wimax = 6,
		Bluetooth = 7,
		Ethernet = 9,
		Vpn = 17,
	}
}
