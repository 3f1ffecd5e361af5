/*
 * Holds the views of one last-read dashboard item: a publication cover, an author line and a title
 * line. The constructor finds the child views and balances their line counts. It also sizes and
 * configures the cover, sets typefaces and attaches a long-press effect wired to the view model's
 * commands. Model property changes are forwarded to the cover view.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Ralmetra.Controls;
using Ralmetra.Dashboard;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;
using Xamarin.Forms;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers
{
    internal class DashboardLastReadViewHolder : PublicationViewHolderBase<IDashboardViewModel, DashboardLastReadPublicationHorizontalListView>
    {
        public DroidPublicationCoverView PublicationCoverView { get; }
        public TextView AuthorTextView { get; }
        public TextView TitleTextView { get; }

        public DashboardLastReadViewHolder(View itemView, DashboardLastReadPublicationHorizontalListView element)
            : base(itemView, element)
        {
            // If the item view is not a ViewGroup, the child views stay null and none of the setup
            // below runs.
            if (!(itemView is ViewGroup vg))
                return;
            PublicationCoverView = vg.FindViewById<DroidPublicationCoverView>(2131230904);
            AuthorTextView = vg.FindViewById<TextView>(2131230733);
            TitleTextView = vg.FindViewById<TextView>(2131231024);

            AuthorTextView.SetSingleLine(true);
            AuthorTextView.SetMaxLines(1);
            TitleTextView.SetSingleLine(false);
            TitleTextView.SetMaxLines(2);

            // LineCount is only known after layout, so it is rechecked on every layout change and
            // the update is queued on the main thread. For example, a title that wraps to 2 lines
            // leaves the author 1 line, and a 1-line title lets the author use 2, so the item uses
            // at most 3 text lines.
            TitleTextView.LayoutChange += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (TitleTextView.LineCount > 1)
                    {
                        AuthorTextView.SetSingleLine(true);
                        AuthorTextView.SetMaxLines(1);
                    }
                    else
                    {
                        AuthorTextView.SetSingleLine(false);
                        AuthorTextView.SetMaxLines(2);
                    }
                });
            };

            var context = PublicationCoverView.Context;
            // The dimension is read in pixels, converted to dp, and then truncated to an int for
            // CoverWidth.
            double width = context.Resources.GetDimensionPixelSize(2131099987);
            width = context.PixelsToDp(width);

            PublicationCoverView.CoverVerticalOptions = LayoutOptions.End;
            PublicationCoverView.CoverWidth = (int)width;
            PublicationCoverView.PlaceholderDrawableId = 2131165500;
            PublicationCoverView.ShowReadProgress = true;
            PublicationCoverView.ShowOptions = true;
            // When ViewModel is null, the cover gets no options command.
            PublicationCoverView.ShowOptionsCommand = ViewModel?.ShowPublicationOptionsCommand;

            var manager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
            AuthorTextView.SetTypeface(manager.Roboto, TypefaceStyle.Normal);
            TitleTextView.SetTypeface(manager.MontserratBold, TypefaceStyle.Bold);

            // The first action runs ShowPublicationOptionsCommand with haptic feedback for the
            // current Model. The second runs LocalPublicationSelectedCommand only when that
            // command is not null.
            var longPressedEffect = new DroidLongPressedEffect(
                vg,
                Option.Some<System.Action>(WithViewModel(vm => vm.ShowPublicationOptionsCommand.ExecuteWithHapticFeedback(Model))),
                WithViewModel(vm => vm.LocalPublicationSelectedCommand.SomeNotNull()
                    .MatchSome(c => c.Execute(Model))));

            longPressedEffect.Attach();
        }

        protected DashboardLastReadViewHolder(System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both model change handlers just pass the event on to the cover view.
            PublicationCoverView.OnModelPropertyChanged(sender, e);
        }

        protected override void OnModelPublicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PublicationCoverView.OnModelPublicationPropertyChanged(sender, e);
        }
    }
}
