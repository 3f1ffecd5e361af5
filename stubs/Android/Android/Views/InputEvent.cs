// Stand-in for Mono.Android's Android.Views.InputEvent: the base of touch and key events.
namespace Android.Views
{
	public abstract partial class InputEvent : Java.Lang.Object
	{
		public abstract long EventTime { get; }
	}
}
