// Stand-in for Mono.Android's Android.Net.NetworkInfo: a network's type and state.
namespace Android.Net
{
	public partial class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo(ConnectivityType type, bool isConnected)
		{
			Type = type;
			IsConnected = isConnected;
		}

		public ConnectivityType Type { get; }
		public bool IsConnected { get; }
		public bool IsConnectedOrConnecting => IsConnected;
		public bool IsAvailable => IsConnected;
		public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : Type.ToString().ToUpperInvariant();
	}
}
