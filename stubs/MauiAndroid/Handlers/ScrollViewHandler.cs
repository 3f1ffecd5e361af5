// Stand-in for the net-android shape of MAUI's ScrollViewHandler (a MauiScrollView for an
// IScrollView; the net10.0 one has no Android view). Global namespace: see ViewHandler.cs.
using Microsoft.Maui;
using Microsoft.Maui.Platform;

public class ScrollViewHandler : ViewHandler<IScrollView, MauiScrollView>, Microsoft.Maui.Handlers.IScrollViewHandler
{
	public static IPropertyMapper<IScrollView, ScrollViewHandler> Mapper = new PropertyMapper<IScrollView, ScrollViewHandler>(ViewMapper)
	{
		[nameof(IScrollView.Content)] = MapContent,
		[nameof(IScrollView.Orientation)] = MapOrientation,
	};

	public ScrollViewHandler() : base(Mapper)
	{
	}

	public ScrollViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper ?? Mapper, commandMapper)
	{
	}

	IScrollView Microsoft.Maui.Handlers.IScrollViewHandler.VirtualView => VirtualView;

	object Microsoft.Maui.Handlers.IScrollViewHandler.PlatformView => PlatformView;

	protected override MauiScrollView CreatePlatformView() => new MauiScrollView(Context);

	public static void MapContent(ScrollViewHandler handler, IScrollView scrollView)
	{
		if (handler.PlatformView == null || handler.MauiContext == null)
			return;
		handler.PlatformView.SetContent((scrollView.PresentedContent as IView)?.ToPlatform(handler.MauiContext));
	}

	public static void MapOrientation(ScrollViewHandler handler, IScrollView scrollView) =>
		handler.PlatformView?.SetOrientation(scrollView.Orientation);
}
