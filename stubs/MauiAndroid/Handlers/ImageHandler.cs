// Stand-in for the net-android shape of MAUI's ImageHandler (an Android image view for an IImage;
// a file source is looked up among the app's drawables). Global namespace: see ViewHandler.cs.
using Android.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

public class ImageHandler : ViewHandler<IImage, ImageView>, IImageHandler
{
	public static IPropertyMapper<IImage, IImageHandler> Mapper = new PropertyMapper<IImage, IImageHandler>(ViewMapper)
	{
		[nameof(IImageSourcePart.Source)] = MapSource,
	};

	public ImageHandler() : base(Mapper)
	{
	}

	public ImageHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper ?? Mapper, commandMapper)
	{
	}

	IImage IImageHandler.VirtualView => VirtualView;

	object IImageHandler.PlatformView => PlatformView;

	ImageSourcePartLoader IImageHandler.SourceLoader => null;

	protected override ImageView CreatePlatformView() => new ImageView(Context);

	public static void MapSource(IImageHandler handler, IImage image)
	{
		if (!(handler is ImageHandler imageHandler) || imageHandler.PlatformView == null)
			return;
		var file = (image.Source as IFileImageSource)?.File;
		imageHandler.PlatformView.SetImageDrawable(
			Microsoft.Maui.Controls.Compatibility.Platform.Android.ResourceManager.GetDrawable(imageHandler.Context, file));
	}
}
