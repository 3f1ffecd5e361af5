/*
 * Provides an abstract RecyclerView holder base for a collection cell. It finds and styles the
 * covers, name, count and options views, then keeps them in step with the bound collection model.
 * Assigning Model moves the PropertyChanged subscriptions from the old model and its shelf to the
 * new ones. The two handlers route each handled property to one Update method. The setter
 * refreshes nothing itself, so the views show a new model only after the Update methods run.
 */
using System;
using System.ComponentModel;
using Android.Graphics;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Huyn.PluralNet;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.Theme;
using Ralmetra.ViewModels;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace Ralmetra.Droid.Renderers
{
    internal abstract class CollectionViewHolderBase<TVm, TLv> : RecyclerView.ViewHolder
        where TVm : ICommonListViewModel
        where TLv : FastListView
    {
        private readonly TLv _element;
        private ICollectionModel _model;

        protected TVm ViewModel => (TVm) _element?.BindingContext;

        /// <summary>
        /// Unsubscribing before replacing stops a recycled holder from updating its views for a
        /// model it no longer shows. A non-null model needs a non-null Shelf, since both subscribe
        /// and unsubscribe dereference it. Assigning null only detaches.
        /// </summary>
        public ICollectionModel Model
        {
            get => _model;
            set
            {
                if (_model != null)
                {
                    _model.Shelf.PropertyChanged -= OnModelShelfPropertyChanged;
                    _model.PropertyChanged -= OnModelPropertyChanged;
                }

                _model = value;

                if (_model != null)
                {
                    _model.PropertyChanged += OnModelPropertyChanged;
                    _model.Shelf.PropertyChanged += OnModelShelfPropertyChanged;
                }
            }
        }

        public DroidCollectionCoversView CollectionCoversView { get; }
        public TextView NameTextView { get; }
        public TextView PublicationsCountTextView { get; }
        public DroidImageButton OptionsButton { get; }

        protected CollectionViewHolderBase(AView itemView, TLv element) : base(itemView)
        {
            _element = element;

            if (itemView is ViewGroup parent)
            {
                CollectionCoversView = parent.FindViewById<DroidCollectionCoversView>(Resource.Id.coversView);
                NameTextView = parent.FindViewById<TextView>(Resource.Id.label_name);
                PublicationsCountTextView = parent.FindViewById<TextView>(Resource.Id.textView_publications_count);
                OptionsButton = parent.FindViewById<DroidImageButton>(Resource.Id.button_options);

                var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

                PublicationsCountTextView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
                PublicationsCountTextView.SetTextColor(AppTheme.Current.SecondaryLabelTextColor.ToAndroid());

                NameTextView.SetTypeface(typefaceManager.MontserratBold, TypefaceStyle.Bold);
                NameTextView.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());

                OptionsButton.TintColor = AppTheme.Current.ImageButtonTintColor.ToFormsColor();
                OptionsButton.SetImageResource(Resource.Drawable.ic_ellipses_vertical_rounded_rect);

                // The as cast yields null when the list's controller does not implement
                // IChildrenAnimator.
                parent.TouchableEffect();
                CollectionCoversView.ChildrenAnimator = _element.ChildrenAnimatorController as IChildrenAnimator;
            }
        }

        protected CollectionViewHolderBase(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        /// <summary>
        /// Each handled name updates one view and returns; any other property is ignored.
        /// Subclasses override this to add names, calling base first as the details holders do.
        /// </summary>
        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICollectionModel.Covers))
            {
                UpdateCovers();
                return;
            }

            if (e.PropertyName == nameof(ICollectionModel.IsSelected))
            {
                UpdateIsSelected();
                return;
            }

            if (e.PropertyName == nameof(ICollectionModel.PublicationsCount))
            {
                UpdatePublicationsCount();
            }
        }

        /// <summary>
        /// Only the shelf's Name is handled here; it rewrites the name label.
        /// </summary>
        protected virtual void OnModelShelfPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Mobile.Db.Shelves.IShelf.Name))
            {
                UpdateShelfName();
            }
        }

        /// <summary>
        /// The lookup is deferred: ViewModel is read when the returned action runs, not when it is
        /// built. A null view model skips the action.
        /// </summary>
        protected Action WithViewModel(Action<TVm> action)
        {
            return () => { ViewModel.SomeNotNull().MatchSome(action); };
        }

        internal void UpdateCovers()
        {
            // A null Model clears the covers' items source. The other Update methods require a
            // non-null Model.
            CollectionCoversView.RelativeItemsStack.ItemsSource = Model?.Covers;
        }

        internal void UpdateShelfName()
        {
            NameTextView.Text = Model.Shelf.Name;
        }

        internal void UpdatePublicationsCount()
        {
            // GetPlural picks the format for the count under the current language's plural rules,
            // then string.Format inserts the count. For example, counts of 1 and 5 can select
            // different forms of the Publications resource.
            PublicationsCountTextView.Text = string.Format(
                StringResources.ResourceManager.GetPlural(Consts.Plurals.Publications, Model.PublicationsCount),
                Model.PublicationsCount);
        }

        internal void UpdateIsSelected()
        {
            CollectionCoversView.IsSelected = Model.IsSelected;
        }
    }
}
