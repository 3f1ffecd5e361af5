// Stand-in for Xamarin.Forms.Platform.Android's PlatformEffect: an effect whose container and
// control are the Android views of the element it is attached to.
using System.Reflection;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
	{
		// The core keeps the setters to itself; the backend hands the views over as the real one does.
		internal void SetViews(ViewGroup container, AView control)
		{
			var type = typeof(PlatformEffect<ViewGroup, AView>);
			type.GetProperty(nameof(Container)).SetValue(this, container);
			type.GetProperty(nameof(Control)).SetValue(this, control);
		}
	}
}
