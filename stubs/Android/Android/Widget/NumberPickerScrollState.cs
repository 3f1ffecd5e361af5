// Stand-in for Mono.Android's Android.Widget.NumberPickerScrollState (values as Android's).
namespace Android.Widget
{
	public enum NumberPickerScrollState
	{
		Idle = 0,
		TouchScroll = 1,
		Fling = 2,
	}
}
