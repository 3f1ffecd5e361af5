// Stand-in for Mono.Android's Android.Bluetooth.State.
namespace Android.Bluetooth
{
	public enum State
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3,
		Off = 10,
		TurningOn = 11,
		On = 12,
		TurningOff = 13,
	}
}
