// Stand-in for Mono.Android's Android.Net.ConnectivityManager (the older app's members): the extras of
// the connectivity-change broadcast, named as Android names them.
namespace Android.Net
{
	public partial class ConnectivityManager
	{
		public const string ExtraNetworkInfo = "networkInfo";
		public const string ExtraNoConnectivity = "noConnectivity";
	}
}
