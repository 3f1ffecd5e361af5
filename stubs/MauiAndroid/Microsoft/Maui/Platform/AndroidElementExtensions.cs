// Stand-in for MAUI's net-android ElementExtensions.ToPlatform: a MAUI view's Android view, made by
// the view's handler (created from the context's handler registry when it has none yet). Named
// apart from the net10.0 ElementExtensions, whose ToPlatform gives a plain object.
using Android.Views;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui.Platform
{
	public static class AndroidElementExtensions
	{
		public static View ToPlatform(this IView view, IMauiContext context)
		{
			if (view == null)
				return null;
			if (view.Handler == null)
			{
				var handler = context.Handlers.GetHandler(view.GetType());
				handler.SetMauiContext(context);
				handler.SetVirtualView(view);
			}

			return view.Handler.PlatformView as View;
		}
	}
}
