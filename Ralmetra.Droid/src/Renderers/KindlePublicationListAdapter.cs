/*
 * List variant of the publication adapter that fills each row's author and title text views as
 * well as its cover view. Binding runs the base first so the holder's model subscription exists.
 * Recycling clears the cover after the base has cleared the model.
 */
using System;
using System.Collections.ObjectModel;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using JavaObject = Java.Lang.Object;
using Ralmetra.Controls;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle.Publication;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Renderers
{
    public abstract class KindlePublicationListAdapter<TVh, TVm> : KindlePublicationAdapterBase<TVh, TVm, FastListView>
        where TVh : KindlePublicationListViewHolderBase<TVm>
        where TVm : class, IBookshelfViewModel
    {
        protected KindlePublicationListAdapter(FastListView element, ObservableCollection<IKindlePublicationModel> items) : base(
            element, items) { }

        protected KindlePublicationListAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            
            if (!(holder is TVh viewHolder)) { return; }
            
            IKindlePublicationModel model = Items[position];

            viewHolder.PublicationCoverView.SetPublicationModel(Option.Some(model));
            // Author and title are written on every bind and are not reset on recycle, because the
            // next bind of a holder of this type overwrites them.
            viewHolder.AuthorTextView.Text = model.Author;
            viewHolder.TitleTextView.Text = model.Title;
        }

        public override void OnViewRecycled(JavaObject holder)
        {
            base.OnViewRecycled(holder);
            
            if (holder is TVh listViewHolder)
            {
                // Resetting to None detaches the cover from the publication it was showing.
                listViewHolder.PublicationCoverView.SetPublicationModel(Option.None<IKindlePublicationModel>());
            }
        }
    }
}
