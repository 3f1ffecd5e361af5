// Stand-in for Mono.Android's Android.OS.PowerManager: a device on mains power, screen on, no saver.
namespace Android.OS
{
	public sealed partial class PowerManager : Java.Lang.Object
	{
		public bool IsPowerSaveMode => false;
		public bool IsInteractive => true;
		public bool IsDeviceIdleMode => false;
		public bool IsIgnoringBatteryOptimizations(string packageName) => false;
	}
}
