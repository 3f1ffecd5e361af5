/*
 * Sets up the personalized publications strip as a horizontal, snapping RecyclerView and swaps in
 * a new adapter for each items source, disposing the adapter it replaces. The setup matches the
 * last-read strip except for the view id and the scroll reset, which this strip does not do. The
 * base handler calls UpdateItemsSource on connect and on every ItemsSource change.
 */
using Android.Graphics;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Github.Lordavel.Gravitysnaphelper;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Ralmetra.Mobile.Platform;
using Microsoft.Maui.Platform;
using Optional;
using System.Collections.Generic;

namespace Ralmetra.Droid.MauiHandlers
{
    public class DashboardPersonalizedPublicationListViewHandler : FastHorizontalListViewHandler<DashboardPersonalizedPublicationListView>
    {
        /// <summary>
        /// Holds the adapter bound most recently, so the next source change can dispose it. It is
        /// None until the first matching source arrives.
        /// </summary>
        private Option<DashboardPersonalizedPublicationAdapter> _adapter;

        protected override RecyclerView CreatePlatformView()
        {
            var recyclerView = base.CreatePlatformView();

            // A fixed size skips relayout of the RecyclerView itself when its contents change, and
            // a null animator disables item change animations.
            RecyclerView.HasFixedSize = true;
            RecyclerView.SetItemAnimator(null);
            SnapHelper snapHelper;
            if (!DeviceSupportChecker.IsSupportedEink)
            {
                // Items snap to the leading edge.
                snapHelper = new GravitySnapHelper((int)global::Android.Views.GravityFlags.Start, false);
            }
            else
            {
                snapHelper = new EinkSnapHelper();
            }

            snapHelper.AttachToRecyclerView(RecyclerView);

            LinearLayoutManager layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false);
            RecyclerView.SetLayoutManager(layoutManager);

            RecyclerView.Id = Ralmetra.Controls.Effects.UiId.PersonalizedList.ToAndroid();

            return recyclerView;
        }

        protected override void UpdateItemsSource()
        {
            // Any IEnumerable of PersonalizedPublicationDto is accepted, so a list or an array
            // binds as well. Null or another element type clears the adapter.
            if (VirtualView.ItemsSource is IEnumerable<PersonalizedPublicationDto> itemsSource)
            {
                var adapter = new DashboardPersonalizedPublicationAdapter(VirtualView, itemsSource);
                RecyclerView.SetAdapter(adapter);
                RecyclerView.Measure((int)Context.ToPixels(VirtualView.Width), (int)Context.ToPixels(VirtualView.Height));
                // The old adapter is disposed only after the new one is set, so the RecyclerView
                // never holds a disposed adapter.
                _adapter.MatchSome((adapter) => adapter.Dispose());
                _adapter = adapter.Some();
            }
            else
            {
                RecyclerView.SetAdapter(null);
                _adapter.MatchSome((adapter) => adapter.Dispose());
            }
        }
    }
}
