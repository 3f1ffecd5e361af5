// Stand-in for Mono.Android's Android.Views.SurfaceOrientation (values as Android's).

namespace Android.Views
{
	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3,
	}
}
