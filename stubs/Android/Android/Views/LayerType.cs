// Stand-in for Mono.Android's Android.Views.LayerType (values as Android's).

namespace Android.Views
{
	public enum LayerType
	{
		None = 0,
		Software = 1,
		Hardware = 2,
	}
}
