// Stand-in for Mono.Android's Android.OS.Build: the identity of a plain device (no emulator or
// vendor signature) running Android 14.
namespace Android.OS
{
	public partial class Build : Java.Lang.Object
	{
		public const string Unknown = "unknown";

		public static string Board => "host";
		public static string Bootloader => Unknown;
		public static string Brand => "ralmetra";
		public static string Device => "androidhost";
		public static string Display => "androidhost-14";
		public static string Fingerprint => "ralmetra/androidhost/androidhost:14/UP1A/1:user/release-keys";
		public static string Hardware => "host";
		public static string Id => "UP1A";
		public static string Manufacturer => "Ralmetra";
		public static string Model => "Android Host";
		public static string Product => "androidhost";
		public static string Serial => Unknown;
		public static string Tags => "release-keys";
		public static string Type => "user";
		public static string[] SupportedAbis => new[] { "x86_64" };

		/// <summary>Android 8+ answers the serial only to apps with READ_PHONE_STATE; none is granted here.</summary>
		public static string GetSerial() => throw new Java.Lang.SecurityException("getSerial: The user does not meet the application's requirements");

		public partial class VERSION : Java.Lang.Object
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
			public static string Release => "14";
			public static string Codename => "REL";
		}
	}
}
