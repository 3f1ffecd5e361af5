// Stand-in for Mono.Android's Android.Views.ImportantForAccessibility (values as Android's).

namespace Android.Views
{
	public enum ImportantForAccessibility
	{
		Auto = 0,
		Yes = 1,
		No = 2,
		NoHideDescendants = 4,
	}
}
