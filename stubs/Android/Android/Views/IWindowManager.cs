// Stand-in for Mono.Android's Android.Views.IWindowManager: the window service's display.
namespace Android.Views
{
	public partial interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}
}
