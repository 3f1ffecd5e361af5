/*
 * Provides an abstract RecyclerView holder for the trash entry in a bookshelf list. Its
 * constructor looks up the trash button container, the button and the label in the inflated cell.
 * It then styles them once from the list's theme and the current app theme, and nothing is rebound
 * later.
 */
using Android.Graphics;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Shelf;
using Ralmetra.Theme;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace Ralmetra.Droid.Renderers
{
    internal abstract class CollectionTrashViewHolder<TVm, TLv> : RecyclerView.ViewHolder
        where TVm : IBookshelfViewModel
        where TLv : FastListView
    {
        private const double CornerRadius = 4;

        private readonly TLv _element;

        /// <summary>
        /// This is read on every access, so it follows BindingContext changes; a null element gives
        /// the default value.
        /// </summary>
        protected TVm ViewModel => (TVm) _element?.BindingContext;

        public FrameLayout NavigateToTrashButtonContainer { get; }
        public DroidTappableView NavigateToTrashButton { get; }
        public TextView TrashLabel { get; }

        protected CollectionTrashViewHolder(AView itemView, TLv element) : base(itemView)
        {
            _element = element;

            // If the item view is not a ViewGroup, all three view properties stay null.
            if (itemView is ViewGroup parent)
            {
                NavigateToTrashButtonContainer = parent.FindViewById<FrameLayout>(Resource.Id.trashButtonContainer);
                NavigateToTrashButton = parent.FindViewById<DroidTappableView>(Resource.Id.navigateToTrashButton);
                TrashLabel = parent.FindViewById<TextView>(Resource.Id.textView_trash);
                var imageView_trash = parent.FindViewById<DroidTintedFastImage>(Resource.Id.imageView_trash);
                imageView_trash.IsTintEnabled = true;
                imageView_trash.TintColor = element.Theme.TrashIconColor.ToFormsColor();

                // Applies a uniform radius of 4 on every corner. The effect is attached before the
                // theme's background color is set on the same container.
                DroidRoundedCornersEffect.Attach(NavigateToTrashButtonContainer, Colors.LightTrashButtonColor.ToFormsColor(),
                    new Thickness(CornerRadius));
                NavigateToTrashButtonContainer.SetBackgroundColor(element.Theme.TrashButtonColor.ToAndroid());

                TrashLabel.Text = StringResources.Trash;
                TrashLabel.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());
                var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
                TrashLabel.SetTypeface(typefaceManager.MontserratBold, TypefaceStyle.Bold);
            }
        }

        /// <summary>
        /// The Android runtime uses this constructor to wrap an existing Java object. It leaves the
        /// element and all view properties unset.
        /// </summary>
        protected CollectionTrashViewHolder(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }
    }
}
