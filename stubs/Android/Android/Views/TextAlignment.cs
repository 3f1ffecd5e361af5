// Stand-in for Mono.Android's Android.Views.TextAlignment (values as Android's).

namespace Android.Views
{
	public enum TextAlignment
	{
		Inherit = 0,
		Gravity = 1,
		TextStart = 2,
		TextEnd = 3,
		Center = 4,
		ViewStart = 5,
		ViewEnd = 6,
	}
}
