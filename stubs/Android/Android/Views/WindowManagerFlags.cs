// Stand-in for Mono.Android's Android.Views.WindowManagerFlags (values as Android's).
using System;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 128,
		NotTouchable = 16,
		NotFocusable = 8,
		Fullscreen = 1024,
		ForceNotFullscreen = 2048,
		LayoutNoLimits = 512,
		TranslucentStatus = 67108864,
		TranslucentNavigation = 134217728,
		DrawsSystemBarBackgrounds = -2147483648,
		Secure = 8192,
	}
}
