// Stand-in for the net-android shape of MAUI's LabelHandler (an AppCompat text view for an ILabel
// with its text and colour; the net10.0 one has no Android view). Global namespace: see ViewHandler.cs.
using AndroidX.AppCompat.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Platform;

public class LabelHandler : ViewHandler<ILabel, AppCompatTextView>, Microsoft.Maui.Handlers.ILabelHandler
{
	public static IPropertyMapper<ILabel, LabelHandler> Mapper = new PropertyMapper<ILabel, LabelHandler>(ViewMapper)
	{
		[nameof(IText.Text)] = MapText,
		[nameof(ITextStyle.TextColor)] = MapTextColor,
	};

	public LabelHandler() : base(Mapper)
	{
	}

	public LabelHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper ?? Mapper, commandMapper)
	{
	}

	ILabel Microsoft.Maui.Handlers.ILabelHandler.VirtualView => VirtualView;

	object Microsoft.Maui.Handlers.ILabelHandler.PlatformView => PlatformView;

	protected override AppCompatTextView CreatePlatformView() => new AppCompatTextView(Context);

	public static void MapText(LabelHandler handler, ILabel label)
	{
		if (handler.PlatformView != null)
			handler.PlatformView.Text = label.Text;
	}

	public static void MapTextColor(LabelHandler handler, ILabel label)
	{
		if (handler.PlatformView != null && label.TextColor != null)
			handler.PlatformView.SetTextColor(label.TextColor.ToPlatform());
	}
}
