// Stand-in for Mono.Android's Android.Views.MeasureSpecMode (values as Android's).

namespace Android.Views
{
	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1073741824,
		AtMost = -2147483648,
	}
}
