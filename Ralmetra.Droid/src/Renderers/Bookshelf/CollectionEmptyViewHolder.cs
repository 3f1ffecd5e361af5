/*
 * Provides the RecyclerView holders for the two bookshelf placeholder rows: one shown when there
 * are no collections and one shown when there are no publications. Both look up their view model
 * through a ViewModel property. That property reads the FastListView's BindingContext on every
 * access and yields None when the element is null or the context is not an IBookshelfViewModel.
 * Every step that needs the view model is therefore skipped in that case. The collection holder
 * styles its views once in the constructor, and the adapter then calls UpdateLayout,
 * UpdateButtonVisibility and UpdateText on each bind. The publication holder does all its work in
 * its constructor.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI.Extensions;
using Ralmetra.Shelf;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Button = Android.Widget.Button;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers.Bookshelf
{
    #region CollectionEmptyViewHolder
    internal class CollectionEmptyViewHolder : RecyclerView.ViewHolder
    {
    /// <summary>
    /// Bottom margin of the text, in dp, when the add button is hidden; UpdateLayout converts it
    /// with DpToPixels.
    /// </summary>
    private const int BottomMarginWithoutButton = 136;
        private const int BottomMarginWithButton = 0;
        private const int NoCollectionsTextViewTopMargin = 17;

        private readonly FastListView _element;
        private readonly TextView _noCollectionsTextView;
        private readonly Button _noCollectionsButton;
        
        /// <summary>
        /// Evaluated anew on each access, so it always reflects the element's current
        /// BindingContext rather than one captured earlier.
        /// </summary>
        private Optional.Option<IBookshelfViewModel> ViewModel
        {
            get
            {
                return _element.SomeNotNull().FlatMap(element =>
                {
                    if (!(element.BindingContext is IBookshelfViewModel vm))
                    {
                        return Optional.Option.None<IBookshelfViewModel>();
                    }

                    return vm.Some();
                });
            }
        }

        /// <summary>
        /// The JNI constructor sets no fields, so ViewModel is None here and every Update method
        /// does nothing.
        /// </summary>
        public CollectionEmptyViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            
        }
        public CollectionEmptyViewHolder(View itemView, FastListView element) : base(itemView)
        {
            _element = element;
            
            // Child views are looked up only when the item view is a ViewGroup; otherwise the
            // constructor returns and leaves the text view and button unset.
            if (!(itemView is ViewGroup view)) return;
            
            var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

            _noCollectionsTextView = view.FindViewById<TextView>(Resource.Id.NoCollectionsTextView);
            _noCollectionsButton = view.FindViewById<Button>(Resource.Id.buttonAddCollection);
            // The button is styled here once; only its visibility changes later, through
            // UpdateButtonVisibility.
            _noCollectionsButton.Text = StringResources.AddFirstCollection;
            _noCollectionsButton.SetTextColor(AppTheme.Current.RalmetraGreenButtonTextColor.ToAndroid());
            _noCollectionsButton.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
            _noCollectionsButton.SetAllCaps(false);
            _noCollectionsTextView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
            _noCollectionsTextView.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());

            // Runs only if a view model is bound at construction time. The click handler keeps
            // that view model instance, while the text is refreshed later by UpdateText.
            ViewModel.MatchSome(viewModel =>
            {
                _noCollectionsTextView.Text = viewModel.NoCollectionsText;
                _noCollectionsButton.Click += (s, e) =>
                {
                    viewModel.AddCollectionCommand?.Execute(null);
                };
            });
        }

        internal void UpdateLayout()
        {
            // On tablets the margins are left as the layout defines them.
            if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Tablet)
            {
                return;
            }
            
            ViewModel.MatchSome(viewModel =>
            {
                // Example: when CanAddNewCollection is true the bottom margin is 0 dp, because the
                // button sits below the text; when it is false the margin is 136 dp. The top
                // margin is always 17 dp.
                var bottomMargin = viewModel.CanAddNewCollection ? BottomMarginWithButton : BottomMarginWithoutButton;
                // New params replace the existing ones entirely, so any other layout settings on
                // the text view are dropped.
                var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                layoutParams.SetMargins(0, _noCollectionsTextView.Context.DpToPixels(NoCollectionsTextViewTopMargin), 0, _noCollectionsTextView.Context.DpToPixels(bottomMargin));
                _noCollectionsTextView.LayoutParameters = layoutParams;
            });
        }

        internal void UpdateButtonVisibility()
        {
            ViewModel.MatchSome(viewModel =>
            {
                // Gone removes the button from layout, which pairs with the larger bottom margin
                // UpdateLayout picks in the same case.
                _noCollectionsButton.Visibility = viewModel.CanAddNewCollection ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        internal void UpdateText()
        {
            ViewModel.MatchSome(viewModel =>
            {
                _noCollectionsTextView.Text = viewModel.NoCollectionsText;
            });
        }
    }
    #endregion
    #region PublicationEmptyViewHolder
    /// <summary>
    /// Holder for the single placeholder row shown when a publication list or grid is set to show
    /// only its empty template.
    /// </summary>
    internal class PublicationEmptyViewHolder : RecyclerView.ViewHolder
    {
        private readonly FastListView _element;
        private Optional.Option<IBookshelfViewModel> ViewModel
        {
            get
            {
                return _element.SomeNotNull().FlatMap(element =>
                {
                    if (!(element.BindingContext is IBookshelfViewModel vm))
                    {
                        return Optional.Option.None<IBookshelfViewModel>();
                    }

                    return vm.Some();
                });
            }
        }

        public PublicationEmptyViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PublicationEmptyViewHolder(View itemView, FastListView element) : base(itemView)
        {
            _element = element;

            if (!(itemView is ViewGroup view)) return;
            
            var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

            // Each lookup is wrapped in SomeNotNull, so a view missing from the inflated layout is
            // skipped instead of being dereferenced.
            var emptyPublicationImageView = view.FindViewById<ImageView>(Resource.Id.EmptyPublicationImageView);
            emptyPublicationImageView.SomeNotNull().MatchSome(img =>
            {
                img.SetColorFilter(element.Theme.NoPublicationImageColor.ToAndroid());
            });
            var signLabel = view.FindViewById<TextView>(Resource.Id.SignLabel);
            signLabel.SomeNotNull().MatchSome(textView =>
            {
                // The label text and the button text come from the element's EmptyViewText and
                // EmptyViewActionText, not from the view model.
                textView.Text = element.EmptyViewText;
                textView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
                textView.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());
            });
            
            var addFileToPhoneLabel = view.FindViewById<Button>(Resource.Id.AddFileToPhoneLabel);

            addFileToPhoneLabel.SomeNotNull().MatchSome(button =>
            {
                button.Text = element.EmptyViewActionText;
                button.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
                button.SetAllCaps(false);
                // The click handler is attached only if a view model is bound when the holder is
                // built; it runs BookshelfEmptyViewActionCommand with a null parameter.
                ViewModel.MatchSome(viewModel =>
                {
                    button.Click += (s, e) =>
                    {
                        viewModel.BookshelfEmptyViewActionCommand?.Execute(null);
                    };
                });
            });
        }
    }
    #endregion
}
