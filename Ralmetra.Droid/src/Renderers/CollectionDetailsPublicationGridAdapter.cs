using System.Collections.ObjectModel;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Shelf.Collection;
using Ralmetra.Shelf.Publication;
using LayoutInflater = Android.Views.LayoutInflater;
using ViewGroup = Android.Views.ViewGroup;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// The grid of a collection's publications: one cell each, whose read progress and options
    /// follow the collection's view type.
    /// </summary>
    public class CollectionDetailsPublicationGridAdapter : PublicationGridAdapter<CollectionDetailsPublicationGridViewHolder, ICollectionDetailsViewModel>
    {
        public CollectionDetailsPublicationGridAdapter(FastGridView element, ObservableCollection<IPublicationModel> items) : base(element, items)
        {
        }

        protected CollectionDetailsPublicationGridAdapter(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.BookshelfPublicationGridItem, parent, false);
            return new CollectionDetailsPublicationGridViewHolder(itemView, ElementHandle);
        }

        /// <summary>
        /// A recycled cell may have been shown under another view type, so it is updated on every bind.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            if (holder is CollectionDetailsPublicationGridViewHolder detailsHolder)
            {
                detailsHolder.UpdateViewType();
            }
        }
    }
}
