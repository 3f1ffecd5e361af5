// Stand-in for Mono.Android's Android.Animation.StateListAnimator: the animators a view runs as its state
// (pressed, enabled...) changes; it keeps what it was given and runs nothing.
namespace Android.Animation
{
	public partial class StateListAnimator : Java.Lang.Object
	{
	}
}
