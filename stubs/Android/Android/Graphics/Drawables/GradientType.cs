// Stand-in for Mono.Android's Android.Graphics.Drawables.GradientType (values as Android's).
namespace Android.Graphics.Drawables
{
	public enum GradientType
	{
		LinearGradient = 0,
		RadialGradient = 1,
		SweepGradient = 2,
	}
}
