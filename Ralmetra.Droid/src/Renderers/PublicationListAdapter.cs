/*
 * List adapter for publications. On top of the base binding, it puts the item into the holder's
 * cover view as Some and writes the author and title texts. On recycle it resets only the cover to
 * None, so the two texts keep their old values until the holder is bound again.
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
    public abstract class PublicationListAdapter<TVh, TVm> : PublicationAdapterBase<TVh, TVm, FastListView>
        where TVh : PublicationListViewHolderBase<TVm>
        where TVm : IPublicationListViewModel {
        protected PublicationListAdapter(FastListView element, ObservableCollection<IPublicationModel> items) : base(
         element, items) { }

        protected PublicationListAdapter(nint javaReference, JniHandleOwnership transfer) : base(javaReference,
         transfer) { }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            // The base call sets the holder's Model first, and the cover view, author and title
            // are then filled from the same item.
            base.OnBindViewHolder(holder, position);
            if(holder is TVh viewHolder) {
                var item = Items[position];
                viewHolder.PublicationCoverView.PublicationModel = Some(item);
                viewHolder.AuthorTextView.Text = item.Author;
                viewHolder.TitleTextView.Text = item.Title;
            }
        }

        public override void OnViewRecycled(Java.Lang.Object holder) {
            base.OnViewRecycled(holder);
            if(holder is TVh viewHolder) {
                viewHolder.PublicationCoverView.PublicationModel = None<IPublicationModel>();
            }
        }
    }
}
