/*
 * Renders DashboardLastReadPublicationHorizontalListView as a horizontal RecyclerView whose items
 * snap to the leading edge and are supplied by a DashboardLastReadPublicationListAdapter. The
 * native view is configured once when it is created. A new adapter is built each time the items
 * source is updated.
 */
using System.Collections.ObjectModel;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Com.Github.Lordavel.Gravitysnaphelper;
using Ralmetra.Controls;
using Ralmetra.Shelf.Publication;
using Object = Java.Lang.Object;

namespace Ralmetra.Droid.Renderers
{
    public class DashboardLastReadPublicationHorizontalListViewRenderer : FastHorizontalListViewRenderer<DashboardLastReadPublicationHorizontalListView>
    {
        public DashboardLastReadPublicationHorizontalListViewRenderer(Context context)
            : base(context)
        {
        }

        protected override RecyclerView CreateNativeControl()
        {
            var result = base.CreateNativeControl();

            RecyclerView.HasFixedSize = true;
            // A null item animator turns off add, remove and change animations.
            RecyclerView.SetItemAnimator(null);
            // Items snap to the leading edge.
            var snapHelper = new GravitySnapHelper((int)global::Android.Views.GravityFlags.Start, false);
            snapHelper.AttachToRecyclerView(RecyclerView);
            var layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false) ;
            RecyclerView.SetLayoutManager(layoutManager);

            return result;
        }

        protected override void UpdateItemsSource()
        {
            // Only an ObservableCollection<IPublicationModel> is displayed. Any other source,
            // including null, clears the list.
            if (Element.ItemsSource is ObservableCollection<IPublicationModel> items)
            {
                RecyclerView.SetAdapter(new DashboardLastReadPublicationListAdapter(Element, items));
                // The list scrolls back to the first item because a fresh adapter has replaced the
                // previous contents.
                RecyclerView.ScrollToPosition(0);
            }
            else
            {
                RecyclerView.SetAdapter(null);
            }
        }
    }
}
