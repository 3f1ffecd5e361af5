/*
 * Adapts the vertical publication list in collection details for a RecyclerView. It creates every
 * holder from one cell layout and ignores viewType. After each base bind, it refreshes the
 * holder's controls that depend on the view type.
 */
using System.Collections.ObjectModel;
using AndroidX.RecyclerView.Widget;
using AView = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using LayoutInflater = Android.Views.LayoutInflater;
using Ralmetra.Controls;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Droid.Renderers
{
    public class
        CollectionDetailsPublicationListAdapter : PublicationListAdapter<CollectionDetailsPublicationListViewHolder,
            ICollectionDetailsViewModel>
    {
        public CollectionDetailsPublicationListAdapter(FastListView element, ObservableCollection<IPublicationModel> items) :
            base(element, items)
        {
        }

        protected CollectionDetailsPublicationListAdapter(nint javaReference,
            global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView adds the returned view to the parent
            // itself.
            var itemView = LayoutInflater
                .From(parent.Context).Inflate(Resource.Layout.cell_collection_publication_vertical, parent, false);

            return new CollectionDetailsPublicationListViewHolder(itemView, ElementHandle);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            if (holder is CollectionDetailsPublicationListViewHolder detailsHolder)
            {
                // This runs on every bind, so a recycled holder matches the view model's current
                // ViewType even when no ViewType change reached this holder.
                detailsHolder.UpdateViewType();
            }
        }
    }
}
