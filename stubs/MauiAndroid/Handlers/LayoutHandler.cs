// Stand-in for the net-android shape of MAUI's LayoutHandler (a LayoutViewGroup holding the
// layout's children; the net10.0 one has no Android view). Global namespace: see ViewHandler.cs.
using Microsoft.Maui;
using Microsoft.Maui.Platform;

public class LayoutHandler : ViewHandler<ILayout, LayoutViewGroup>, ILayoutHandler
{
	public static IPropertyMapper<ILayout, LayoutHandler> Mapper = new PropertyMapper<ILayout, LayoutHandler>(ViewMapper);

	public LayoutHandler() : base(Mapper)
	{
	}

	public LayoutHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper ?? Mapper, commandMapper)
	{
	}

	ILayout ILayoutHandler.VirtualView => VirtualView;

	object ILayoutHandler.PlatformView => PlatformView;

	protected override LayoutViewGroup CreatePlatformView() => new LayoutViewGroup(Context) { CrossPlatformLayout = VirtualView };

	public override void SetVirtualView(IView view)
	{
		base.SetVirtualView(view);
		Clear();
		foreach (var child in VirtualView)
			Add(child);
	}

	public void Add(IView child) => PlatformView?.AddView(child.ToPlatform(MauiContext));

	public void Remove(IView child)
	{
		if (child.Handler?.PlatformView is Android.Views.View view)
			PlatformView?.RemoveView(view);
	}

	public void Clear() => PlatformView?.RemoveAllViews();

	public void Insert(int index, IView child) => PlatformView?.AddView(child.ToPlatform(MauiContext), index);

	public void Update(int index, IView child)
	{
		PlatformView?.RemoveViewAt(index);
		Insert(index, child);
	}

	// Nothing is drawn here, so the drawing order of the children has nothing to change.
	public void UpdateZIndex(IView child)
	{
	}
}
