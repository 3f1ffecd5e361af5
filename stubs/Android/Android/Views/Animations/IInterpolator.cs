// Stand-in for Mono.Android's Android.Views.Animations.IInterpolator: maps elapsed fraction to progress.
namespace Android.Views.Animations
{
	public partial interface IInterpolator : Android.Animation.ITimeInterpolator
	{
	}
}
