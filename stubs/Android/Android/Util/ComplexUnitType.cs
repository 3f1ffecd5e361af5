// Stand-in for Mono.Android's Android.Util.ComplexUnitType (minimal, written by droid-ui for
// TextView.SetTextSize; values as Android's).
namespace Android.Util
{
	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
		In = 4,
		Mm = 5,
	}
}
