/*
 * Base RecyclerView adapter that shows an observable collection of publication models inside a
 * FastListView-derived control. The item count reads the collection directly, and any change to
 * the collection triggers a full NotifyDataSetChanged. Binding hands the model at the position to
 * a holder of the expected type, and recycling sets it back to null, which through the holder's
 * Model setter drops its property-change subscriptions. The collection subscription made in the
 * constructor is removed on dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Droid.Renderers {
    using Base = RecyclerView.Adapter;

    public abstract class PublicationAdapterBase<TVh, TVm, TLv> : Base
        where TVh : PublicationViewHolderBase<TVm, TLv>
        where TVm : INotifyPropertyChanged
        where TLv : FastListView {
        protected TLv ElementHandle { get; }

        protected ObservableCollection<IPublicationModel> Items { get; }

        public override int ItemCount => Items.Count;

        protected PublicationAdapterBase(TLv element, ObservableCollection<IPublicationModel> items) {
            ElementHandle = element ?? throw new ArgumentNullException(nameof(element));
            Items = items ?? throw new ArgumentNullException(nameof(items));
            Items.CollectionChanged += ItemsCollectionChanged;
        }

        protected PublicationAdapterBase(nint javaReference, JniHandleOwnership transfer) : base(javaReference,
                                                                                                 transfer) { }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            // Holders of any other type are left untouched, both here and on recycle.
            if (holder is TVh viewHolder) {
                var item = Items[position];
                viewHolder.Model = item;
            }
        }

        public override void OnViewRecycled(Java.Lang.Object holder) {
            if (holder is TVh viewHolder) {
                viewHolder.Model = null;
            }
            base.OnViewRecycled(holder);
        }

        /// <summary>
        /// Any add, remove, move or reset redraws every row; it is virtual so derived adapters can
        /// react more narrowly.
        /// </summary>
        protected virtual void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            NotifyDataSetChanged();
            }

        protected override void Dispose(bool disposing)
            {
                if (disposing) {
                    Items.CollectionChanged -= ItemsCollectionChanged;
                }
                base.Dispose(disposing);
            }
    }
}
