// Stand-in for Mono.Android's Android.Views.Keycode (values as Android's).

namespace Android.Views
{
	public enum Keycode
	{
		Unknown = 0,
		Back = 4,
		Home = 3,
		VolumeUp = 24,
		VolumeDown = 25,
		Enter = 66,
		Del = 67,
		Menu = 82,
		Headsethook = 79,
		MediaPlayPause = 85,
		MediaStop = 86,
		MediaNext = 87,
		MediaPrevious = 88,
		MediaRewind = 89,
		MediaFastForward = 90,
		MediaPlay = 126,
		MediaPause = 127,
	}
}
