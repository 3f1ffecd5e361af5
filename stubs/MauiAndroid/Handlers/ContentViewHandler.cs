// Stand-in for the net-android shape of MAUI's ContentViewHandler (a ContentViewGroup for an
// IContentView; the net10.0 one has no Android view). Global namespace: see ViewHandler.cs.
using Microsoft.Maui;
using Microsoft.Maui.Platform;

public class ContentViewHandler : ViewHandler<IContentView, ContentViewGroup>, Microsoft.Maui.Handlers.IContentViewHandler
{
	public static IPropertyMapper<IContentView, ContentViewHandler> Mapper = new PropertyMapper<IContentView, ContentViewHandler>(ViewMapper)
	{
		[nameof(IContentView.Content)] = MapContent,
	};

	public ContentViewHandler() : base(Mapper)
	{
	}

	public ContentViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper ?? Mapper, commandMapper)
	{
	}

	IContentView Microsoft.Maui.Handlers.IContentViewHandler.VirtualView => VirtualView;

	object Microsoft.Maui.Handlers.IContentViewHandler.PlatformView => PlatformView;

	protected override ContentViewGroup CreatePlatformView() => new ContentViewGroup(Context) { CrossPlatformLayout = VirtualView };

	public static void MapContent(ContentViewHandler handler, IContentView contentView)
	{
		if (handler.PlatformView == null || handler.MauiContext == null)
			return;
		handler.PlatformView.RemoveAllViews();
		if (contentView.PresentedContent is IView content)
			handler.PlatformView.AddView(content.ToPlatform(handler.MauiContext));
	}
}
