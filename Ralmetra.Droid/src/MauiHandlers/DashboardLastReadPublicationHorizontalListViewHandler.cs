/*
 * Sets up the last-read publications strip as a horizontal, snapping RecyclerView and gives it a
 * new adapter whenever the items source changes. The base handler inflates the view and calls
 * UpdateItemsSource on connect. This class adds the snap helper, the layout manager and the view
 * id, and builds a fresh adapter for each source.
 */
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Github.Lordavel.Gravitysnaphelper;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Platform;
using Ralmetra.Shelf.Publication;
using Microsoft.Maui.Platform;
using System.Collections.ObjectModel;

namespace Ralmetra.Droid.MauiHandlers
{
    public class DashboardLastReadPublicationHorizontalListViewHandler : FastHorizontalListViewHandler<DashboardLastReadPublicationHorizontalListView>
    {
        protected override RecyclerView CreatePlatformView()
        {
            var recyclerView = base.CreatePlatformView();

            // A fixed size lets the RecyclerView skip laying itself out again when the adapter's
            // contents change. A null animator turns off item change animations.
            RecyclerView.HasFixedSize = true;
            RecyclerView.SetItemAnimator(null);
            SnapHelper snapHelper;
            if (!DeviceSupportChecker.IsSupportedEink)
            {
                // Items snap to the leading edge; e-ink
                // devices get EinkSnapHelper instead.
                snapHelper = new GravitySnapHelper((int)global::Android.Views.GravityFlags.Start, false);
            }
            else
            {
                snapHelper = new EinkSnapHelper();
            }

            snapHelper.AttachToRecyclerView(RecyclerView);

            LinearLayoutManager layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false);
            RecyclerView.SetLayoutManager(layoutManager);
            // The id is the shared UiId value LastReadList, mapped to an Android id by ToAndroid.
            RecyclerView.Id = Ralmetra.Controls.Effects.UiId.LastReadList.ToAndroid();

            return recyclerView;
        }

        protected override void UpdateItemsSource()
        {
            // Only an ObservableCollection of IPublicationModel is bound. A plain list, another
            // element type or null goes to the else branch and leaves the strip empty.
            if (VirtualView.ItemsSource is ObservableCollection<IPublicationModel> itemsSource)
            {
                RecyclerView.SetAdapter(new DashboardLastReadPublicationListAdapter(VirtualView, itemsSource));
                // Each new adapter starts the list back at its first item.
                RecyclerView.ScrollToPosition(0);
                // The measure uses the virtual view's width and height, converted from
                // device-independent units to pixels by ToPixels.
                RecyclerView.Measure((int)Context.ToPixels(VirtualView.Width), (int)Context.ToPixels(VirtualView.Height));
            }
            else
            {
                RecyclerView.SetAdapter(null);
            }
        }
    }
}
