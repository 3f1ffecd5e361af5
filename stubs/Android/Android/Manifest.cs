// Stand-in for Mono.Android's Android.Manifest: the platform's permission names.
namespace Android
{
	public sealed partial class Manifest : Java.Lang.Object
	{
		public sealed partial class Permission : Java.Lang.Object
		{
			public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
			public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string Internet = "android.permission.INTERNET";
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
		}
	}
}
