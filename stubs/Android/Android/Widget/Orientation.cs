// Stand-in for Mono.Android's Android.Widget.Orientation (values as Android's).
namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}
}
