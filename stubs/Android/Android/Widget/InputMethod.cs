// Stand-in for Mono.Android's Android.Widget.InputMethod (a popup's need for the keyboard; values as Android's).
namespace Android.Widget
{
	public enum InputMethod
	{
		FromFocusable = 0,
		Needed = 1,
		NotNeeded = 2,
	}
}
