// Stand-in for Mono.Android's Android.Views.ViewStates (values as Android's).

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}
}
