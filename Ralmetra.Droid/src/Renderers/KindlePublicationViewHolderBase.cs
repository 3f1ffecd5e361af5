/*
 * Base view holder that keeps an optional publication model and subscribes to its PropertyChanged
 * while it is assigned, passing changes on to an overridable hook.
 */
using System;
using System.ComponentModel;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Kindle.Publication;
using Optional;

namespace Ralmetra.Droid.Renderers
{
    public abstract class KindlePublicationViewHolderBase<TVm, TLv> : RecyclerView.ViewHolder
        where TVm : class, IBookshelfViewModel
        where TLv : FastListView
    {
        private readonly TLv _element;

        private Option<IKindlePublicationModel> _model;
        
        protected KindlePublicationViewHolderBase(View itemView, TLv element) : base(itemView)
        {
            _element = element ?? throw new ArgumentNullException(nameof(element));
        }
        
        protected KindlePublicationViewHolderBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        
        /// <summary>
        /// Returns None when the control's binding context is not a TVm, or when that view model's
        /// KindleBookshelfViewModel is null.
        /// </summary>
        protected Option<IKindleBookshelfViewModel> ViewModel => (_element.BindingContext as TVm)
            .SomeNotNull()
            .FlatMap((TVm x) => x.KindleBookshelfViewModel.SomeNotNull());

        public Option<IKindlePublicationModel> Model
        {
            get => _model;
            set => SetModel(value);
        }

        private void SetModel(Option<IKindlePublicationModel> value)
        {
            // The old handler is removed before the new one is added. Assigning the same model
            // twice therefore leaves exactly one subscription, and assigning None leaves none.
            _model.MatchSome((IKindlePublicationModel model) => model.PropertyChanged -= OnModelPropertyChanged);
            
            _model = value;
            
            _model.MatchSome((IKindlePublicationModel model) => model.PropertyChanged += OnModelPropertyChanged);
        }

        /// <summary>
        /// Does nothing here; subclasses override it.
        /// </summary>
        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }
}
