// Stand-in for Mono.Android's Android.Telephony.TelephonyManager: a device with no SIM card (the
// SIM and network fields are empty, as Android gives them without one).
namespace Android.Telephony
{
	public partial class TelephonyManager : Java.Lang.Object
	{
		public SimState SimState => SimState.Absent;
		public string SimOperator => string.Empty;
		public string SimOperatorName => string.Empty;
		public string SimCountryIso => string.Empty;
		public string NetworkOperator => string.Empty;
		public string NetworkOperatorName => string.Empty;
		public string NetworkCountryIso => string.Empty;

		// Android 10+ answers these only to privileged apps
		public string Line1Number => throw new Java.Lang.SecurityException("getLine1NumberForDisplay: Neither user nor current process has READ_PHONE_STATE");
		public string SubscriberId => throw new Java.Lang.SecurityException("getSubscriberId: The user does not meet the application's requirements");
		public string DeviceId => throw new Java.Lang.SecurityException("getDeviceId: The user does not meet the application's requirements");
		public string Imei => throw new Java.Lang.SecurityException("getImeiForSlot: The user does not meet the application's requirements");
	}
}
