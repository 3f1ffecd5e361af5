// Stand-in for Mono.Android's Android.Net.Wifi.WifiManager: Wi-Fi is on when this machine has a
// network (see ConnectivityManager); locks keep their held state.
namespace Android.Net.Wifi
{
	public partial class WifiManager : Java.Lang.Object
	{
		public const string WifiStateChangedAction = "android.net.wifi.WIFI_STATE_CHANGED";
		public const string NetworkStateChangedAction = "android.net.wifi.STATE_CHANGE";

		public static WifiManager FromContext(Android.Content.Context context)
			=> (WifiManager)context.GetSystemService(Android.Content.Context.WifiService);

		public bool IsWifiEnabled => ConnectivityManager.IsUp;

		public WifiState WifiState => IsWifiEnabled ? WifiState.Enabled : WifiState.Disabled;

		public WifiInfo ConnectionInfo => new WifiInfo(IsWifiEnabled);

		public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new WifiLock(tag);

		public sealed partial class WifiLock : Java.Lang.Object
		{
			int _count;

			internal WifiLock(string tag) { Tag = tag; }

			internal string Tag { get; }

			public bool IsHeld => _count > 0;

			public void Acquire() => _count++;

			public void Release()
			{
				if (_count == 0)
				{
					throw new Java.Lang.RuntimeException("WifiLock under-locked " + Tag);
				}

				_count--;
			}

			public void SetReferenceCounted(bool refCounted) { }
		}
	}
}
