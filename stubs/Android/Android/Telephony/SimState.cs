// Stand-in for Mono.Android's Android.Telephony.SimState.
namespace Android.Telephony
{
	public enum SimState
	{
		Unknown = 0,
		Absent = 1,
		PinRequired = 2,
		PukRequired = 3,
		NetworkLocked = 4,
		Ready = 5,
	}
}
