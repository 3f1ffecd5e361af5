/*
 * Base RecyclerView adapter that shows an observable collection of publication models in a list or
 * grid control. Binding gives each view holder its model so the holder can follow that model's
 * property changes, and recycling takes the model away again. Any change to the collection
 * triggers a full rebind, and disposing removes that handler.
 */
using System;
using System.Collections.ObjectModel;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using JavaObject = Java.Lang.Object;
using Ralmetra.Controls;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle.Publication;
using Optional;
using System.Collections.Specialized;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers
{
    public abstract class KindlePublicationAdapterBase<TVh, TVm, TLv> : RecyclerView.Adapter
        where TVh : KindlePublicationViewHolderBase<TVm, TLv>
        where TVm : class, IBookshelfViewModel
        where TLv : FastListView
    {
        protected KindlePublicationAdapterBase(TLv element, ObservableCollection<IKindlePublicationModel> items)
        {
            ElementHandle = element ?? throw new ArgumentNullException(nameof(element));
            Items = items ?? throw new ArgumentNullException(nameof(items));
            
            // The adapter stays subscribed until Dispose, and every add, remove, move or reset
            // goes through NotifyDataSetChanged below.
            Items.CollectionChanged += ItemsCollectionChanged;
        }
        
        protected KindlePublicationAdapterBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected TLv ElementHandle { get; }
        
        protected ObservableCollection<IKindlePublicationModel> Items { get; }
        
        public override int ItemCount => Items.Count;
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left untouched.
            if (!(holder is TVh viewHolder)) { return; }
            
            IKindlePublicationModel model = Items[position];
                
            // A null entry becomes None, so the holder subscribes to nothing for it.
            viewHolder.Model = model.SomeNotNull();
        }

        public override void OnViewRecycled(JavaObject holder)
        {
            // Clearing the model makes the holder unsubscribe from the previous publication's
            // PropertyChanged, so a recycled view stops reacting to it.
            if (holder is TVh viewHolder) { viewHolder.Model = Option.None<IKindlePublicationModel>(); }
            
            base.OnViewRecycled(holder);
        }
        
        /// <summary>
        /// Every kind of change rebinds all items, and no per-item notifications are raised.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After this, the collection no longer holds a handler pointing at this adapter.
                Items.CollectionChanged -= ItemsCollectionChanged;
            }
            
            base.Dispose(disposing);
        }
    }
}
