// Stand-in for Mono.Android's Android.Bluetooth.BluetoothAdapter: this device has no Bluetooth
// radio, so there is no default adapter (as on Android without one).
namespace Android.Bluetooth
{
	public sealed partial class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
		public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

		BluetoothAdapter() { }

		public static BluetoothAdapter DefaultAdapter => null;

		public bool IsEnabled => false;
		public State State => State.Off;
	}
}
