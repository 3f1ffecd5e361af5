// Stand-in for Mono.Android's Android.Bluetooth.DeviceClass (BluetoothClass.Device values).
namespace Android.Bluetooth
{
	public enum DeviceClass
	{
		AudioVideoUncategorized = 1024,
		AudioVideoWearableHeadset = 1028,
		AudioVideoHandsfree = 1032,
		AudioVideoHeadphones = 1048,
		AudioVideoCarAudio = 1056,
		PhoneSmart = 524,
	}
}
