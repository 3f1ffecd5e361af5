// Stand-in for Mono.Android's Android.Graphics.Format (values as Android's).

namespace Android.Graphics
{
	public enum Format
	{
		Unknown = 0,
		Translucent = -3,
		Transparent = -2,
		Opaque = -1,
		Rgba8888 = 1,
		Rgb565 = 4,
	}
}
