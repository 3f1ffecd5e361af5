/*
 * Binds a publication cell in a collection's grid to its collection-details view model on Android.
 * The constructor wires the cover's tap and options commands and a long-press effect once. After
 * that, each property change named ViewType recomputes whether read progress and the options
 * control are shown.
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
using ViewGroup = Android.Views.ViewGroup;
using CollectionType = Ralmetra.Shelf.Collection.CollectionViewType;

namespace Ralmetra.Droid.Renderers
{
    public class CollectionDetailsPublicationGridViewHolder : PublicationGridViewHolderBase<ICollectionDetailsViewModel>
    {
        private const int PublicationCoverTopMargin = 15;

        /// <summary>
        /// Maps the view type to a flag: Details gives true, while Trash and Select give false.
        /// </summary>
        private readonly CollectionViewTypeToBooleanConverter _optionsVisibleConverter = new CollectionViewTypeToBooleanConverter
        {
            Trash = false,
            Details = true,
            Select = false
        };

        public CollectionDetailsPublicationGridViewHolder(AView itemView, FastGridView element)
            : base(itemView, element)
        {
            if (itemView is ViewGroup parent)
            {
                // Both commands are read from the view model once, here. If ViewModel is null at
                // this moment, the cover gets null commands.
                PublicationCoverView.StateButtonCommand = ViewModel?.PublicationTappedCommand;
                PublicationCoverView.ShowOptionsCommand = ViewModel?.ShowPublicationOptionsCommand;
                PublicationCoverView.CoverVerticalOptions = LayoutOptions.End;
                PublicationCoverView.CoverMargin = new Thickness(0, PublicationCoverTopMargin, 0, 0);
                PublicationCoverView.CoverWidth = Mobile.UI.LayoutInfo.Instance.GridCoverWidth;
                // The first action, wrapped as an Option, opens the publication options with
                // haptic feedback. The second runs the tap command only when one is set. Model is
                // read when an action fires, so a recycled holder acts on the publication it
                // currently shows.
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

        protected CollectionDetailsPublicationGridViewHolder(nint javaReference,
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
            // Example: a ViewType of Details gives true and shows both read progress and options;
            // Trash or Select gives false and hides both.
            var state = (bool) _optionsVisibleConverter.Convert(ViewModel.ViewType, typeof(CollectionType), null,
                CultureInfo.CurrentUICulture);

            PublicationCoverView.ShowReadProgress = state;
            PublicationCoverView.ShowOptions = state;
        }
    }
}
