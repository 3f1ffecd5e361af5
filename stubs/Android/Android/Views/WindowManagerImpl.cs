// Stand-in for Android's window service (android.view.WindowManagerImpl, what
// Context.GetSystemService("window") gives): one display.
namespace Android.Views
{
	public partial class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		public WindowManagerImpl(Display display) { DefaultDisplay = display; }

		public Display DefaultDisplay { get; }
	}
}
