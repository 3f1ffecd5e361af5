/*
 * Binds a publication row in a collection's vertical list to its collection-details view model on
 * Android. The constructor wires the cover's tap command, the options button and a long-press
 * effect. Each property change named ViewType, and each bind from the adapter, recomputes whether
 * read progress and the options button appear.
 */
using System.ComponentModel;
using System.Globalization;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Extensions;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.ViewModels;
using Optional;
using Xamarin.Forms;
using AView = Android.Views.View;
using CollectionType = Ralmetra.Shelf.Collection.CollectionViewType;
using ViewGroup = Android.Views.ViewGroup;

namespace Ralmetra.Droid.Renderers
{
    public class
        CollectionDetailsPublicationListViewHolder : PublicationListViewHolderBase<ICollectionDetailsViewModel>
    {
        /// <summary>
        /// Details maps to true; Trash and Select map to false.
        /// </summary>
        private readonly CollectionViewTypeToBooleanConverter _optionsVisibleConverter = new CollectionViewTypeToBooleanConverter
        {
            Trash = false,
            Details = true,
            Select = false
        };

        public CollectionDetailsPublicationListViewHolder(AView itemView, FastListView element)
            : base(itemView, element)
        {
            if (itemView is ViewGroup parent)
            {
                PublicationCoverView.StateButtonCommand = ViewModel?.PublicationTappedCommand;
                // A plain click opens options without haptic feedback. ViewModel is looked up at
                // click time, and a null view model or command does nothing.
                OptionsButton.Click += (s, e) =>
                {
                    ViewModel?.ShowPublicationOptionsCommand?.Execute(Model);
                };
                // The wiring matches the grid holder. The first action opens options with haptic
                // feedback, the second runs the tap command when one is set, and Model is read
                // when an action fires.
                var commonListLongPressEffect = new DroidLongPressedEffect(parent,
                    WithViewModel(vm =>
                    {
                        vm.ShowPublicationOptionsCommand.ExecuteWithHapticFeedback(Model);
                    }).Some(),
                    WithViewModel(vm =>
                    {
                        vm.PublicationTappedCommand.SomeNotNull().MatchSome(c => { c.Execute(Model); });
                    }));

                commonListLongPressEffect.Attach();
            }
        }

        protected CollectionDetailsPublicationListViewHolder(nint javaReference,
            global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            if (e.PropertyName == nameof(ICollectionDetailsViewModel.ViewType))
            {
                UpdateViewType();
            }
        }

        internal void UpdateViewType()
        {
            var state = (bool) _optionsVisibleConverter.Convert(ViewModel.ViewType, typeof(CollectionType), null,
                CultureInfo.CurrentUICulture);

            PublicationCoverView.ShowReadProgress = state;
            // Gone, rather than Invisible, removes the button from layout, so the row reclaims its
            // space outside the Details view type.
            OptionsButton.Visibility = state ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
        }
    }
}
