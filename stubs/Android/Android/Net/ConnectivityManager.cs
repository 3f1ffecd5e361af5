// Stand-in for Mono.Android's Android.Net.ConnectivityManager: this machine's network counts as a
// connected Wi-Fi network when any network interface is up, none otherwise.
using System.Linq;
using System.Net.NetworkInformation;

namespace Android.Net
{
	public partial class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

		public static ConnectivityManager FromContext(Android.Content.Context context)
			=> (ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);

		internal static bool IsUp => NetworkInterface.GetAllNetworkInterfaces()
			.Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			|| NetworkInterface.GetIsNetworkAvailable();

		public NetworkInfo ActiveNetworkInfo => IsUp ? new NetworkInfo(ConnectivityType.Wifi, true) : null;
	}
}
