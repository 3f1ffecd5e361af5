// Stand-in for Mono.Android's Android.Views.ScrollbarStyles (values as Android's).

namespace Android.Views
{
	public enum ScrollbarStyles
	{
		InsideOverlay = 0,
		InsideInset = 16777216,
		OutsideOverlay = 33554432,
		OutsideInset = 50331648,
	}
}
