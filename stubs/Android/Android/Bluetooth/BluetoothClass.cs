// Stand-in for Mono.Android's Android.Bluetooth.BluetoothClass: a device's class.
namespace Android.Bluetooth
{
	public sealed partial class BluetoothClass : Java.Lang.Object, Android.OS.IParcelable
	{
		internal BluetoothClass(DeviceClass deviceClass) { DeviceClass = deviceClass; }

		public DeviceClass DeviceClass { get; }
	}
}
