/*
 * List row view holder for publications. It looks up the cover, author, title, options button and
 * bottom divider in its item layout, and styles them from the current app theme, layout info and
 * typefaces resolved from the IoC container. The cover is vertically centred, given the list cover
 * width and a placeholder drawable, and the row gets a touch effect. Property changes from the
 * model and from its publication are forwarded to the cover view. All of this setup runs only when
 * itemView is a ViewGroup; the JNI constructor sets none of these properties.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf;
using Ralmetra.Theme;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers {
    public abstract class PublicationListViewHolderBase<TVm> : PublicationViewHolderBase<TVm, FastListView>
        where TVm : IPublicationListViewModel {
        public DroidPublicationCoverView PublicationCoverView { get; }

        public TextView AuthorTextView { get; }

        public TextView TitleTextView { get; }

        public DroidImageButton OptionsButton { get; }

        protected PublicationListViewHolderBase(View itemView, FastListView element) : base(itemView, element) {
            if(itemView is ViewGroup viewGroup) {
                PublicationCoverView = viewGroup.FindViewById<DroidPublicationCoverView>(Resource.Id.publication_cover);
                AuthorTextView = viewGroup.FindViewById<TextView>(Resource.Id.author);
                TitleTextView = viewGroup.FindViewById<TextView>(Resource.Id.title);
                OptionsButton = viewGroup.FindViewById<DroidImageButton>(Resource.Id.options);
                // The id is replaced only after the lookup, since searching again for
                // Resource.Id.options would no longer find this button.
                OptionsButton.Id = UiId.OptionsButton.ToAndroid();

                PublicationCoverView.CoverVerticalOptions = LayoutOptions.Center;
                // The width comes from the shared LayoutInfo instance, read through ILayoutInfo,
                // so every list row uses the same cover width.
                PublicationCoverView.CoverWidth = ((ILayoutInfo) LayoutInfo.Instance).ListCoverWidth;
                PublicationCoverView.PlaceholderDrawableId = Resource.Drawable.description_placeholder_23;

                // Each holder resolves the typeface manager when it is constructed; author text
                // uses regular Roboto and the title uses bold Montserrat.
                var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
                AuthorTextView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
                AuthorTextView.SetTextColor(AppTheme.Current.SecondaryLabelTextColor.ToAndroid());
                TitleTextView.SetTypeface(typefaceManager.MontserratBold, TypefaceStyle.Bold);
                TitleTextView.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());
                OptionsButton.TintColor = AppTheme.Current.ImageButtonTintColor.ToFormsColor();
                OptionsButton.SetImageResource(Resource.Drawable.options_button);

                var divider = viewGroup.FindViewById<View>(Resource.Id.divider_bottom);
                divider.SetBackgroundColor(AppTheme.Current.SeparatorLineColor.ToAndroid());

                viewGroup.TouchableEffect();
            }
        }

        protected PublicationListViewHolderBase(nint javaReference, JniHandleOwnership transfer) : base(
         javaReference, transfer) { }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            PublicationCoverView.OnModelPropertyChanged(sender, e);
        }

        protected override void OnModelPublicationPropertyChanged(object sender, PropertyChangedEventArgs e) {
            PublicationCoverView.OnModelPublicationPropertyChanged(sender, e);
        }
    }
}
