// Stand-in for Mono.Android's Android.Views.OverScrollMode (values as Android's).

namespace Android.Views
{
	public enum OverScrollMode
	{
		Always = 0,
		IfContentScrolls = 1,
		Never = 2,
	}
}
