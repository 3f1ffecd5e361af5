/*
 * List row view holder that finds and styles its cover, author, title and separator views once,
 * when the holder is created. Fonts come from the typeface manager resolved through the IoC
 * container, and colors come from the current app theme. A row therefore keeps the theme that was
 * active when it was created. Property changes of the bound publication are forwarded to the cover
 * view.
 */
using System.ComponentModel;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf;
using Ralmetra.Theme;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers
{
    public abstract class KindlePublicationListViewHolderBase<TVm> : KindlePublicationViewHolderBase<TVm, FastListView>
        where TVm : class, IBookshelfViewModel
    {
        protected KindlePublicationListViewHolderBase(View itemView, FastListView element) : base(itemView, element)
        {
            // An item view that is not a ViewGroup gets none of the lookups or styling below.
            if (!(itemView is ViewGroup viewGroup)) { return; }
            
            // Each lookup uses ValueOrFailure, so a layout missing any of these ids throws here.
            PublicationCoverView = viewGroup.FindViewById<DroidKindlePublicationCoverView>(Resource.Id.coverView).SomeNotNull().ValueOrFailure();
            PublicationCoverView.SetCoverVerticalOptions(LayoutOptions.Center);
            // The cover is centred vertically and sized to the list cover width taken from the
            // shared layout info.
            PublicationCoverView.SetCoverWidth(((ILayoutInfo)LayoutInfo.Instance).ListCoverWidth);

            IDroidTypefaceManager typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
            
            AuthorTextView = viewGroup.FindViewById<TextView>(Resource.Id.authorTextView).SomeNotNull().ValueOrFailure();
            AuthorTextView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
            AuthorTextView.SetTextColor(AppTheme.Current.SecondaryLabelTextColor.ToAndroid());
            
            TitleTextView = viewGroup.FindViewById<TextView>(Resource.Id.titleTextView).SomeNotNull().ValueOrFailure();
            TitleTextView.SetTypeface(typefaceManager.MontserratBold, TypefaceStyle.Bold);
            TitleTextView.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());

            View separatorLineView = viewGroup.FindViewById<View>(Resource.Id.separatorLineView).SomeNotNull().ValueOrFailure();
            separatorLineView.SetBackgroundColor(AppTheme.Current.SeparatorLineColor.ToAndroid());

            // Applies the touch-feedback extension to the whole row.
            viewGroup.TouchableEffect();
        }
        
        protected KindlePublicationListViewHolderBase(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public DroidKindlePublicationCoverView PublicationCoverView { get; }
        
        public TextView AuthorTextView { get; }
        
        public TextView TitleTextView { get; }

        /// <summary>
        /// Only the cover view reacts here; author and title change only when the row is bound
        /// again.
        /// </summary>
        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
            => PublicationCoverView.OnModelPropertyChanged(e);
    }
}
