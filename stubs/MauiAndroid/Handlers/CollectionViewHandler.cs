// Stand-in for the net-android shape of MAUI's CollectionViewHandler (a RecyclerView with a linear
// layout for a collection view; the net10.0 one has no Android view). Global namespace: see
// ViewHandler.cs.
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

public class CollectionViewHandler : ViewHandler<ReorderableItemsView, RecyclerView>
{
	public static PropertyMapper<ReorderableItemsView, CollectionViewHandler> Mapper = new PropertyMapper<ReorderableItemsView, CollectionViewHandler>(ViewMapper);

	public CollectionViewHandler() : base(Mapper)
	{
	}

	public CollectionViewHandler(PropertyMapper mapper) : base(mapper ?? Mapper)
	{
	}

	protected override RecyclerView CreatePlatformView()
	{
		var recyclerView = new RecyclerView(Context);
		recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
		return recyclerView;
	}
}
