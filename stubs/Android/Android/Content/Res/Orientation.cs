// Stand-in for Mono.Android's Android.Content.Res.Orientation.
namespace Android.Content.Res
{
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
		Square = 3,
	}
}
