// Stand-in for Mono.Android's Android.Animation.ITimeInterpolator: maps elapsed fraction to progress.
namespace Android.Animation
{
	public partial interface ITimeInterpolator : Android.Runtime.IJavaObject
	{
		float GetInterpolation(float input);
	}
}
