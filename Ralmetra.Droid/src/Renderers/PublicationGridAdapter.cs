/*
 * Grid adapter for publications. On top of the base binding, it gives each grid holder's cover
 * view the item wrapped in Some and sets it back to None when the holder is recycled.
 */
using System.Collections.ObjectModel;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Controls;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Publication;
using Ralmetra.Utils;
using Optional;
using static Optional.Option;

namespace Ralmetra.Droid.Renderers {
    public abstract class PublicationGridAdapter<TVh, TVm> : PublicationAdapterBase<TVh, TVm, FastGridView>
        where TVh : PublicationGridViewHolderBase<TVm>
        where TVm : IPublicationListViewModel {
        protected PublicationGridAdapter(FastGridView element, ObservableCollection<IPublicationModel> items) : base(
         element, items) { }

        protected PublicationGridAdapter(nint javaReference, JniHandleOwnership transfer) : base(javaReference,
         transfer) { }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            // The base call runs first, so the holder's Model and its change subscriptions are in
            // place before the cover view receives the same item.
            base.OnBindViewHolder(holder, position);
            if(holder is TVh viewHolder) {
                var item = Items[position];
                viewHolder.PublicationCoverView.PublicationModel = Some(item);
            }
        }

        public override void OnViewRecycled(Java.Lang.Object holder) {
            // The base call runs first and clears the holder's Model, which removes its
            // subscriptions before the cover view is reset.
            base.OnViewRecycled(holder);
            if(holder is TVh viewHolder) {
                viewHolder.PublicationCoverView.PublicationModel = None<IPublicationModel>();
            }
        }
    }
}
