// Stand-in for the net-android shape of MAUI's ActivityIndicatorHandler (an indeterminate Android
// progress bar; the net10.0 one has no Android view). Global namespace: see ViewHandler.cs.
using Android.Views;
using Android.Widget;
using Microsoft.Maui;

public class ActivityIndicatorHandler : ViewHandler<IActivityIndicator, ProgressBar>, Microsoft.Maui.Handlers.IActivityIndicatorHandler
{
	public static IPropertyMapper<IActivityIndicator, ActivityIndicatorHandler> Mapper = new PropertyMapper<IActivityIndicator, ActivityIndicatorHandler>(ViewMapper)
	{
		[nameof(IActivityIndicator.IsRunning)] = MapIsRunning,
	};

	public ActivityIndicatorHandler() : base(Mapper)
	{
	}

	public ActivityIndicatorHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper ?? Mapper, commandMapper)
	{
	}

	IActivityIndicator Microsoft.Maui.Handlers.IActivityIndicatorHandler.VirtualView => VirtualView;

	object Microsoft.Maui.Handlers.IActivityIndicatorHandler.PlatformView => PlatformView;

	protected override ProgressBar CreatePlatformView() => new ProgressBar(Context) { Indeterminate = true };

	public static void MapIsRunning(ActivityIndicatorHandler handler, IActivityIndicator indicator)
	{
		if (handler.PlatformView != null)
			handler.PlatformView.Visibility = indicator.IsRunning ? ViewStates.Visible : ViewStates.Gone;
	}
}
