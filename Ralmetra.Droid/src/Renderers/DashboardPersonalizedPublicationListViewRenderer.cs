/*
 * Sets up a horizontal RecyclerView that snaps items to its start edge. Each time the items source
 * is a sequence of PersonalizedPublicationDto, it builds a new
 * DashboardPersonalizedPublicationAdapter for that source.
 */
using System.Collections.Generic;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Com.Github.Lordavel.Gravitysnaphelper;
using Ralmetra.Controls;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Optional;

namespace Ralmetra.Droid.Renderers
{
    public class DashboardPersonalizedPublicationListViewRenderer : FastHorizontalListViewRenderer<DashboardPersonalizedPublicationListView>
    {
        /// <summary>
        /// Holds the last adapter this renderer created so that it can be disposed. It is None
        /// until the first matching items source.
        /// </summary>
        private Option<DashboardPersonalizedPublicationAdapter> _adapter;
        
        public DashboardPersonalizedPublicationListViewRenderer(Context context)
            : base(context)
        {
        }

        protected override RecyclerView CreateNativeControl()
        {
            // The base result is returned unchanged; the settings below are applied through the
            // RecyclerView property.
            var result = base.CreateNativeControl();

            RecyclerView.HasFixedSize = true;
            RecyclerView.SetItemAnimator(null);
            var snapHelper = new GravitySnapHelper((int)global::Android.Views.GravityFlags.Start, false);
            snapHelper.AttachToRecyclerView(RecyclerView);
            // The layout is horizontal and not reversed, so the first item sits at the start edge.
            var layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false) ;
            RecyclerView.SetLayoutManager(layoutManager);

            return result;
        }

        protected override void UpdateItemsSource()
        {
            // Any IEnumerable of the DTO type matches, lazy sequences included, and the adapter
            // keeps that reference rather than a copy.
            if (Element.ItemsSource is IEnumerable<PersonalizedPublicationDto> items)
            {
                // The new adapter is attached before the old one is disposed, so the list never
                // points to a disposed adapter.
                var dashboardPersonalizedPublicationAdapter = new DashboardPersonalizedPublicationAdapter(Element, items);
                RecyclerView.SetAdapter(dashboardPersonalizedPublicationAdapter);
                _adapter.MatchSome(adapter => adapter.Dispose());
                _adapter = dashboardPersonalizedPublicationAdapter.Some();
            }
            else
            {
                RecyclerView.SetAdapter(null);
                // The disposed adapter stays in the field, so the next items source disposes it
                // again.
                _adapter.MatchSome(adapter => adapter.Dispose());
            }
        }
    }
}
