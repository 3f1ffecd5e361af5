// Part of the Mono.Android stand-in for Android.Bluetooth.BluetoothAdapter: the bonded (paired) devices; none are paired here.
using System.Collections.Generic;

namespace Android.Bluetooth
{
	public sealed partial class BluetoothAdapter
	{
		public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();
	}
}
