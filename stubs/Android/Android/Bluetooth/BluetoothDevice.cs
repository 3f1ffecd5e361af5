// Stand-in for Mono.Android's Android.Bluetooth.BluetoothDevice: a remote device as a broadcast
// names it (the host creates one when it stands for a device connecting).
namespace Android.Bluetooth
{
	public sealed partial class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
	{
		public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
		public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
		public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

		internal BluetoothDevice(string name, string address, DeviceClass deviceClass, bool isConnected)
		{
			Name = name;
			Address = address;
			BluetoothClass = new BluetoothClass(deviceClass);
			_isConnected = isConnected;
		}

		readonly bool _isConnected;

		public string Name { get; }
		public string Address { get; }
		public BluetoothClass BluetoothClass { get; }

		/// <summary>Hidden in Android's API (reached through reflection as isConnected).</summary>
		bool IsConnected() => _isConnected;
	}
}
