/*
 * Holds the views of one personalized publication card. It looks up the cover and two text views,
 * sets their fonts and line limits, and sends taps to the dashboard view model. The adapter sets
 * Model when it binds the holder and resets it to None when the holder is recycled. The tap
 * handler reads both Model and the view model at tap time, so a recycled holder does nothing when
 * tapped.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dashboard;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Ralmetra.Mobile.IoC;
using Optional;
using Xamarin.Forms;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers
{
    internal class DashboardPersonalizedPublicationViewHolder : RecyclerView.ViewHolder
    {
        private readonly DashboardPersonalizedPublicationListView _element;

        /// <summary>
        /// This is set by the adapter; None means the holder is not bound, and then a tap does
        /// nothing.
        /// </summary>
        public Option<PersonalizedPublicationDto> Model { get; set; }

        /// <summary>
        /// The BindingContext cast throws if the binding context is not an IDashboardViewModel.
        /// </summary>
        private Option<IDashboardViewModel> ViewModel =>
            _element.BindingContext
                .SomeNotNull()
                .Map(context => (IDashboardViewModel)context);

        public DroidCoverImage CoverImage { get; }
        public TextView AuthorTextView { get; }
        public TextView TitleTextView { get; }

        public DashboardPersonalizedPublicationViewHolder(View itemView, DashboardPersonalizedPublicationListView element)
            : base(itemView)
        {
            // The element is required because the view model is read from its BindingContext on
            // every tap.
            _element = element ?? throw new System.ArgumentNullException(nameof(element));

            // Without a ViewGroup, the lookups, fonts and tap handler are all skipped, and the
            // view properties stay null.
            if (!(itemView is ViewGroup vg))
                return;

            CoverImage = vg.FindViewById<DroidCoverImage>(2131230795);
            AuthorTextView = vg.FindViewById<TextView>(2131230733);
            TitleTextView = vg.FindViewById<TextView>(2131231024);

            AuthorTextView.SetSingleLine(true);
            AuthorTextView.SetMaxLines(1);
            TitleTextView.SetSingleLine(false);
            TitleTextView.SetMaxLines(2);

            // For example, a title laid out on 2 lines limits the author to 1 line, and a 1-line
            // title lets the author take 2, so there are 3 text lines in either case.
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

            // The typeface manager is resolved from the IoC container, so it must be registered
            // before the first holder is created.
            var manager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
            AuthorTextView.SetTypeface(manager.Roboto, TypefaceStyle.Normal);
            TitleTextView.SetTypeface(manager.MontserratBold, TypefaceStyle.Bold);

            // There is no long-press action; a tap runs the remote selection command only when
            // both the view model and the model are present.
            var longPressedEffect = new DroidLongPressedEffect(
                vg,
                Option.None<System.Action>(),
                () => ViewModel.Merge(Model).MatchSome(models =>
                {
                    // The command is read at tap time, so a command set on the view model after
                    // the holder was created is still used; a null command does nothing.
                    var (vm, model) = models;
                    
                    vm.RemotePublicationSelectedCommand.SomeNotNull()
                        .MatchSome(c => c.Execute(model));
                })
            );

            longPressedEffect.Attach();
        }

        /// <summary>
        /// This constructor leaves the element and the view properties unset.
        /// </summary>
        protected DashboardPersonalizedPublicationViewHolder(System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
