// Stand-in for Mono.Android's Android.Widget.ToastLength (values as Android's).
namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}
}
