// Stand-in for Mono.Android's Android.Views.ActionModeType (values as Android's).

namespace Android.Views
{
	public enum ActionModeType
	{
		Primary = 0,
		Floating = 1,
	}
}
