// Stand-in for Mono.Android's Android.Widget.ScrollState (values as Android's).
namespace Android.Widget
{
	public enum ScrollState
	{
		Idle = 0,
		TouchScroll = 1,
		Fling = 2,
	}
}
