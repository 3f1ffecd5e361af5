// Stand-in for Mono.Android's Android.Views.DescendantFocusability (values as Android's).

namespace Android.Views
{
	public enum DescendantFocusability
	{
		BeforeDescendants = 131072,
		AfterDescendants = 262144,
		BlockDescendants = 393216,
	}
}
