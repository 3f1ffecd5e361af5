// Stand-in for Mono.Android's Android.Views.InputEvent: the base of touch and key events (parcelable, as an intent carries a key event).
namespace Android.Views
{
	public abstract partial class InputEvent : Java.Lang.Object, Android.OS.IParcelable
	{
		public abstract long EventTime { get; }
	}
}
