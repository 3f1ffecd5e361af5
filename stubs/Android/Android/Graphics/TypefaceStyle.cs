// Stand-in for Mono.Android's Android.Graphics.TypefaceStyle (values as Android's).

namespace Android.Graphics
{
	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}
}
