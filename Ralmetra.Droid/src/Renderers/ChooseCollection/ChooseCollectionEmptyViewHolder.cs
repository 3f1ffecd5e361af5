/*
 * Builds the empty-state row of a collection chooser list. The constructor finds the header text
 * and the button in the inflated layout, sets their localized text, typefaces and color, and wires
 * the button's click to the bound view model's add-collection command. The view model is read from
 * the list element's BindingContext only once, during construction, so a BindingContext assigned
 * later does not reach the button.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Options.Publication;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Button = Android.Widget.Button;
using TextView = Android.Widget.TextView;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers.ChooseCollection
{
    class ChooseCollectionEmptyViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        private readonly FastListView _element;

        /// <summary>
        /// Re-evaluated on every read. It yields None when _element is null or its BindingContext
        /// is not an ICollectionChooseViewModel, and Some of that context otherwise.
        /// </summary>
        private Option<ICollectionChooseViewModel> ViewModel =>
            _element.SomeNotNull()
                .FlatMap(element =>
                {
                    if (element.BindingContext is not ICollectionChooseViewModel viewModel)
                    {
                        return Option.None<ICollectionChooseViewModel>();
                    }

                    return viewModel.Some();
                });

        /// <summary>
        /// This constructor leaves _element null, so ViewModel yields None for an instance created
        /// this way.
        /// </summary>
        public ChooseCollectionEmptyViewHolder(IntPtr javaReference,
            global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference,
                transfer)
        {
        }

        public ChooseCollectionEmptyViewHolder(View itemView, FastListView element)
            : base(itemView)
        {
            _element = element;

            // If the inflated root is not a ViewGroup, no child views are looked up, so the row
            // keeps its layout defaults and gets no click handler.
            if (itemView is not ViewGroup viewGroup)
            {
                return;
            }

            var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

            var headerTextView = viewGroup.FindViewById<TextView>(Resource.Id.headerText);
            var noCollectionsButton = viewGroup.FindViewById<Button>(Resource.Id.noCollectionsButton);

            noCollectionsButton.Text = StringResources.AddFirstCollection;
            noCollectionsButton.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
            noCollectionsButton.SetAllCaps(false);

            headerTextView.Text = StringResources.NoCollectionsCanAddInfo;
            headerTextView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
            headerTextView.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());

            ViewModel.MatchSome(viewModel =>
            {
                // The handler captures the view model found at construction. A null
                // AddCollectionCommand makes the click do nothing.
                noCollectionsButton.Click += (s, e) => { viewModel.AddCollectionCommand?.Execute(null); };
            });
        }
    }
}
