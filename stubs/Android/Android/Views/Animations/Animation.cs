// Stand-in for Mono.Android's Android.Views.Animations.Animation: a view animation's timing.
namespace Android.Views.Animations
{
	public abstract partial class Animation : Java.Lang.Object
	{
		public long Duration { get; set; }
		public long StartOffset { get; set; }
		public bool FillAfter { get; set; }
		public IInterpolator Interpolator { get; set; }
	}
}
