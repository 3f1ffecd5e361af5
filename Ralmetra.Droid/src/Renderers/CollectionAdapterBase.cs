using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Shelf.Collection;
using Ralmetra.ViewModels;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// Shared RecyclerView adapter of the collection lists: binds each collection model to its
    /// collection row (the rows past the collections, such as the empty and trash rows, are bound
    /// by the subclass) and redraws on any change of the collections.
    /// </summary>
    public abstract class CollectionAdapterBase<TVm, TLv> : RecyclerView.Adapter
        where TVm : ICommonListViewModel
        where TLv : FastListView
    {
        protected CollectionAdapterBase(TLv element, ObservableCollection<ICollectionModel> items)
        {
            Element = element ?? throw new ArgumentNullException(nameof(element));
            Items = items ?? throw new ArgumentNullException(nameof(items));
            // Removed in Dispose, so the collection does not keep a disposed adapter alive.
            Items.CollectionChanged += ItemsCollectionChanged;
        }

        /// <summary>
        /// Constructor used by the Java bridge; Items and Element stay null on this path.
        /// </summary>
        protected CollectionAdapterBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected TLv Element { get; }

        protected ObservableCollection<ICollectionModel> Items { get; }

        public override int ItemCount => Items.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is CollectionViewHolderBase<TVm, TLv> viewHolder && position < Items.Count)
            {
                // Setting Model moves the holder's subscriptions to this collection; the row then
                // shows its current state.
                viewHolder.Model = Items[position];
                viewHolder.UpdateShelfName();
                viewHolder.UpdatePublicationsCount();
                viewHolder.UpdateCovers();
                viewHolder.UpdateIsSelected();
            }
        }

        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            if (holder is CollectionViewHolderBase<TVm, TLv> viewHolder)
            {
                // A recycled row stops following the collection it showed.
                viewHolder.Model = null;
            }

            base.OnViewRecycled(holder);
        }

        protected virtual void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        protected override void Dispose(bool disposing)
        {
            if (disposing && Items != null)
            {
                Items.CollectionChanged -= ItemsCollectionChanged;
            }

            base.Dispose(disposing);
        }
    }
}
