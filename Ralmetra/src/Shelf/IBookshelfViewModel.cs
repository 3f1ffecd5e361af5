/*
 * Declares the bookshelf screen, which adds collections, shelf-type switching, filters, filter
 * chips and a Kindle shelf on top of the publication list contract. The selected shelf type and
 * the shelf type are Options, so a shelf may have none chosen, and SwitchItems holds the
 * selectable choices. Collection selection, trash selection and selecting a publication into a
 * collection are published as observable streams of Guid or Unit. OnBecomeActive, OnResume and
 * Reset are lifecycle entry points, and the empty-view text, action text and command cover a shelf
 * with nothing to show.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf.Collection;
using Ralmetra.Shelf.Filters;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Publication;
using Ralmetra.ViewModels;
using Optional;

namespace Ralmetra.Shelf
{
    public interface IBookshelfViewModel : IPublicationListViewModel, ICommonListViewModel,
        INotifyPropertyChanged, IDisposable
    {
        ICommand AddCollectionCommand { get; }

        ICommand OpenFiltersCommand { get; }

        ICommand SwitchShelfViewTypeCommand { get; }

        ExtendedObservableCollection<ICollectionModel> Collections { get; }
        Option<SelectableItem<ShelfType>> SelectedShelfType { get; }
        Option<ShelfType> ShelfType { get; }
        ObservableCollection<SelectableItem<ShelfType>> SwitchItems { get; }
        ICommand CollectionSelectedCommand { get; }
        ICommand ShowCollectionOptionsCommand { get; }
        public ICommand NavigateToTrashCommand { get; }
        Ralmetra.Mobile.Db.Settings.Models.IAppConfig AppConfig { get; }
        /// <summary>
        /// Grid and list visibility for collections are two separate flags rather than one value.
        /// </summary>
        bool CanShowCollectionsGrid { get; }
        bool CanShowCollectionsList { get; }
        IObservable<Guid> CollectionSelectedStream { get; }
        IObservable<Unit> TrashSelectedStream { get; }
        IObservable<Guid> SelectPublicationToCollectionStream { get; }
        void OnBecomeActive();

        void OnResume();
        bool AreAnyCollections { get; }
        string NoCollectionsText { get; }
        bool CanAddNewCollection { get; }
        bool CanRefreshCollections { get; }
        bool CanRefreshPublications { get; }
        void Reset();
        IEnumerable<IFilterChipModel> FilterChips { get; }
        bool CanShowChips { get; }
        string BookshelfEmptyViewText { get; }
        string BookshelfEmptyViewActionText { get; }
        ICommand BookshelfEmptyViewActionCommand { get; }
        IKindleBookshelfViewModel KindleBookshelfViewModel { get; }
    }
}
