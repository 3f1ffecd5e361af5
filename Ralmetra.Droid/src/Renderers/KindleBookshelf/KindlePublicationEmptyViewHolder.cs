/*
 * Builds the single placeholder row shown when the bookshelf has nothing to display. The
 * constructor finds the image, text and button in the inflated layout. It styles them from the
 * element's theme, the app theme and typefaces resolved from the IoC container. It then connects
 * the button's clicks to the empty-bookshelf action command of the Kindle bookshelf view model.
 * The click subscription is held in a CompositeDisposable, which is released when the holder is
 * disposed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AndroidX.RecyclerView.Widget;

using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Theme;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms.Platform.Android;
using static Ralmetra.Core.Utils.Client.Extensions.DisposableExtensions;
using static Optional.OptionExtensions;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;

namespace Ralmetra.Droid.Renderers.KindleBookshelf
{

    internal class KindlePublicationEmptyViewHolder : RecyclerView.ViewHolder
    {
        readonly FastListView _element;
        readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        readonly Button _button;

        #region Construction

        /// <summary>
        /// Xamarin.Android uses this constructor to wrap an existing Java object; it leaves
        /// _element and _button unset and subscribes to nothing.
        /// </summary>
        public KindlePublicationEmptyViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public KindlePublicationEmptyViewHolder(global::Android.Views.View itemView, FastListView element)
            : base(itemView)
        {
            _element = element ?? throw new ArgumentNullException(nameof(element));

            // An item view that is not a ViewGroup is accepted but left unstyled and unsubscribed,
            // so _button stays null.
            if (!(itemView is global::Android.Views.ViewGroup linearLayout))
                return;

            // ValueOrFailure throws when the layout lacks the view, so all three ids must exist in
            // the inflated layout.
            var noPublicationImage = linearLayout.FindViewById<ImageView>(Resource.Id.publication_empty_no_publication_image).SomeNotNull().ValueOrFailure();
            noPublicationImage.SetColorFilter(element.Theme.NoPublicationImageColor.ToAndroid());

            var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

            var noPublicationText = linearLayout.FindViewById<TextView>(Resource.Id.publication_empty_no_publication_text).SomeNotNull().ValueOrFailure();
            noPublicationText.Text = element.EmptyViewText;
            noPublicationText.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
            noPublicationText.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());

            _button = linearLayout.FindViewById<Button>(Resource.Id.publication_empty_button).SomeNotNull().ValueOrFailure();
            _button.Text = element.EmptyViewActionText;
            _button.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
            _button.SetAllCaps(false);

            InitializeSubscriptions();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Empty when the element's BindingContext is not an IBookshelfViewModel; it is
        /// re-evaluated on each access, so it reflects the BindingContext at the moment it is read.
        /// </summary>
        Option<IKindleBookshelfViewModel> ViewModel => (_element.BindingContext as IBookshelfViewModel).SomeNotNull()
            .Map(x => x.KindleBookshelfViewModel);

        #endregion


        #region Private methods

        void InitializeSubscriptions()
        {
            // The click subscription is made only if the view model exists at construction time; a
            // BindingContext assigned later adds no subscription.
            ViewModel.MatchSome(viewModel =>
            {
                // ObserveOnUI moves each click onto the UI thread before the command runs, and the
                // command receives a null parameter.
                Observable.FromEventPattern(h => _button.Click += h, h => _button.Click -= h).ObserveOnUI()
                    .Subscribe(_ =>
                    {
                        viewModel.EmptyBookshelfViewModel.ActionCommand.Execute(null);
                    })
                    .DisposeWith(_subscriptions);
            });
        }

        #endregion


        #region IDisposable member

        /// <summary>
        /// Disposing the CompositeDisposable removes the Click handler through the FromEventPattern
        /// removal delegate.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _subscriptions.Dispose();
            base.Dispose(disposing);
        }

        #endregion
    }
}
