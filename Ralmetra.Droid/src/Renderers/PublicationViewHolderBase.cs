/*
 * Base view holder for publication rows. Its Model setter moves the holder's change subscriptions
 * from the old model and its publication to the new one. The adapter sets Model on bind and clears
 * it on recycle, so a recycled holder stops reacting to models it no longer shows. Derived holders
 * override the two change hooks, and WithViewModel wraps an action that needs the list element's
 * view model.
 */
using System;
using System.ComponentModel;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Publication;
using Optional;
using Xamarin.Forms.Internals;

namespace Ralmetra.Droid.Renderers {
    using Base = RecyclerView.ViewHolder;

    public abstract class PublicationViewHolderBase<TVm, TLv> : Base
        where TVm : INotifyPropertyChanged where TLv : FastListView {
        /// <summary>
        /// Read from the element's BindingContext each time and cast to TVm; it is null when either
        /// is null.
        /// </summary>
        protected TVm ViewModel => (TVm) _element?.BindingContext;

        private readonly TLv _element;
        private IPublicationModel _model;

        public IPublicationModel Model {
            get => _model;
            // Subscriptions are removed from the old model before the new one is stored. Setting
            // the same model again therefore leaves exactly one subscription per event, and
            // setting null leaves none.
            set {
                if(_model is not null) {
                    _model.Publication.PropertyChanged -= OnModelPublicationPropertyChanged;
                    _model.PropertyChanged -= OnModelPropertyChanged;
                }
                _model = value;
                if(_model is not null) {
                    _model.PropertyChanged += OnModelPropertyChanged;
                    _model.Publication.PropertyChanged += OnModelPublicationPropertyChanged;
                }
            }
        }

        protected PublicationViewHolderBase(View itemView, TLv element) : base(itemView) {
            _element = element;
        }

        protected PublicationViewHolderBase(nint javaReference, JniHandleOwnership transfer) : base(javaReference,
         transfer) { }

        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Intentionally empty
        }

        protected virtual void OnModelPublicationPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Intentionally empty
        }

        /// <summary>
        /// The returned action reads ViewModel when it runs, not when it is created, and does
        /// nothing if the view model is null at that point.
        /// </summary>
        protected Action WithViewModel(Action<TVm> action) {
            return () => {
                ViewModel.SomeNotNull().MatchSome(action);
            };
        }
    }
}
