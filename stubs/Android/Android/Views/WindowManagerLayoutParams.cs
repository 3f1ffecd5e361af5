// Stand-in for Mono.Android's Android.Views.WindowManagerLayoutParams: a window's flags and input mode.
namespace Android.Views
{
	public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }

		public WindowManagerFlags Flags { get; set; }
		public SoftInput SoftInputMode { get; set; }
		public float ScreenBrightness { get; set; } = -1f;
	}
}
