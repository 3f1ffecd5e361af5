/*
 * Grid variant of the publication adapter that also drives each holder's cover view. On bind, the
 * base first assigns the holder's model and then the cover view receives the same publication. On
 * recycle, the base clears the model before the cover view is cleared.
 */
using System;
using System.Collections.ObjectModel;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using JavaObject = Java.Lang.Object;
using Ralmetra.Controls;
using Ralmetra.Mobile.IoC;
using Ralmetra.Theme;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle.Publication;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public abstract class KindlePublicationGridAdapter<TVh, TVm> : KindlePublicationAdapterBase<TVh, TVm, FastGridView>
        where TVh : KindlePublicationGridViewHolderBase<TVm>
        where TVm : class, IBookshelfViewModel
    {
        protected KindlePublicationGridAdapter(FastGridView element, ObservableCollection<IKindlePublicationModel> items) : base(element, items) { }
        
        protected KindlePublicationGridAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Runs first so the holder's model and its PropertyChanged subscription exist before
            // the cover is set.
            base.OnBindViewHolder(holder, position);
            
            if (!(holder is TVh viewHolder)) { return; }
            
            IKindlePublicationModel model = Items[position];
                
            viewHolder.PublicationCoverView.SetPublicationModel(Option.Some(model));
        }
        
        public override void OnViewRecycled(JavaObject holder)
        {
            base.OnViewRecycled(holder);
            
            // Uses the same type test as the base. The base has already cleared the model, so the
            // cover is reset to None last.
            if (holder is TVh gridViewHolder)
            {
                gridViewHolder.PublicationCoverView.SetPublicationModel(Option.None<IKindlePublicationModel>());
            }
        }
    }
}
