// Stand-in for the net-android shape of MAUI's Microsoft.Maui.Handlers.ViewHandler<TVirtualView,
// TPlatformView>: the real handler over an Android view, with the Android context it works in.
// Declared in the global namespace so that, in the head's handlers, it stands before the net10.0
// class of the same name that `using Microsoft.Maui.Handlers` brings (which has no Context).
using Android.Content;
using Microsoft.Maui;
using Microsoft.Maui.Platform;

public abstract class ViewHandler<TVirtualView, TPlatformView> : Microsoft.Maui.Handlers.ViewHandler<TVirtualView, TPlatformView>
	where TVirtualView : class, IView
	where TPlatformView : Android.Views.View
{
	protected ViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper, commandMapper)
	{
	}

	public Context Context => MauiContext?.Context;
}
