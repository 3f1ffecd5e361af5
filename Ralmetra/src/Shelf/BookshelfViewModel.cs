using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Main;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Navigation;
using Ralmetra.Publication;
using Ralmetra.Shelf.Collection;
using Ralmetra.Shelf.Filters;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Publication;
using Ralmetra.Theme;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Realms;

namespace Ralmetra.Shelf
{
    /// <summary>
    /// The bookshelf tab: the books on the shelf (narrowed by the active filters, in the chosen sort
    /// order) or the collections, the filter chips, and the commands that add a collection, open
    /// the filters, a title's or a collection's options and the trash. The lists are read again
    /// when the filters, the sort order or the stored publications and collections change, or a
    /// title is refreshed (its files removed); the rows follow their titles' downloads.
    /// </summary>
    public class BookshelfViewModel : BindableBase, IBookshelfViewModel
    {
        private readonly IContainer _container;
        private readonly IRealmFactory _realmFactory;
        private readonly Realm _realm;
        private readonly IPublicationModelFactory _publicationModelFactory;
        private readonly IFiltersChipModelFactory _chipModelFactory;
        private readonly ICoverService _coverService;
        private readonly ISettingsWriter _settingsWriter;
        private readonly Subject<Guid> _collectionSelected = new Subject<Guid>();
        private readonly Subject<Unit> _trashSelected = new Subject<Unit>();
        private readonly Subject<Guid> _selectPublicationToCollection = new Subject<Guid>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private Option<SelectableItem<ShelfType>> _selectedShelfType;
        private IEnumerable<IFilterChipModel> _filterChips = Enumerable.Empty<IFilterChipModel>();
        private bool _isRefreshing;

        public BookshelfViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _realmFactory = container.Resolve<IRealmFactory>();
            _realm = _realmFactory.GetInstance();
            var settings = _realmFactory.GetRealmRepository<ISettingsRepository>(_realm);
            AccountSettings = settings.Account;
            AppConfig = settings.AppConfig;
            _publicationModelFactory = container.Resolve<IPublicationModelFactory>();
            _chipModelFactory = container.Resolve<IFiltersChipModelFactory>();
            _coverService = container.Resolve<ICoverService>();
            _settingsWriter = container.Resolve<ISettingsWriter>();
            KindleBookshelfViewModel = container.Resolve<IKindleBookshelfViewModel>();

            SwitchItems = new ObservableCollection<SelectableItem<ShelfType>>
            {
                new SelectableItem<ShelfType>(Shelf.ShelfType.Books, StringResources.BookshelvesFilterAll),
                new SelectableItem<ShelfType>(Shelf.ShelfType.Collections, StringResources.BookshelvesFilterCollections, true),
            };

            AddCollectionCommand = new DelegateCommand(AddCollection);
            OpenFiltersCommand = new DelegateCommand(() => _container.Resolve<IRalmetraDialogService>().ShowShelfFilters().Subscribe());
            SwitchShelfViewTypeCommand = new DelegateCommand<SelectableItem<ShelfType>>(SelectShelfType);
            ToggleShelfViewTypeCommand = new DelegateCommand(() => _settingsWriter.WriteSettings((IAccountSettings account) => account.ToggleShelfViewType()));
            RefreshShelfCommand = new DelegateCommand(Refresh);
            PublicationTappedCommand = new DelegateCommand<IPublicationModel>(model =>
                _subscriptions.Add(ShelfPublicationActions.Open(_container, _realm, model)));
            ShowPublicationOptionsCommand = new DelegateCommand<IPublicationModel>(model =>
                _subscriptions.Add(ShelfPublicationActions.ShowOptions(_container, model)));
            CollectionSelectedCommand = new DelegateCommand<ICollectionModel>(model => _collectionSelected.OnNext(model.Shelf.LocalId));
            ShowCollectionOptionsCommand = new DelegateCommand<ICollectionModel>(model =>
                _container.Resolve<IRalmetraDialogService>().ShowCollectionOptions(model.Shelf.LocalId).Subscribe());
            NavigateToTrashCommand = new DelegateCommand(() => _trashSelected.OnNext(Unit.Default));
            BookshelfEmptyViewActionCommand = new DelegateCommand(() =>
                _container.Resolve<IMainScreenTabsController>().RequestTab(MainScreenTab.Shelves, MainScreenTab.Catalogue));

            _subscriptions.Add(AccountSettings.ObserveForChange(x => x.ActiveShelfFilters, false)
                .Merge(AccountSettings.ObserveForChange(x => x.ActiveShelfSortOrder, false))
                .Subscribe(_ => LoadPublications()));
            var notifications = container.Resolve<IPublicationNotificationService>();
            _subscriptions.Add(notifications.PublicationAddedStream
                .Merge(notifications.PublicationRemovedStream)
                .Merge(notifications.TrashesChangeStream)
                .Merge(notifications.SynchrobookCreatedStream)
                .Merge(notifications.PublicationForceRefreshStream.Select(_ => Unit.Default).ObserveOnUI())
                .Subscribe(_ => LoadPublications()));
            _subscriptions.Add(ShelfPublicationActions.FollowDownloads(container, Publications));
            _subscriptions.Add(notifications.CollectionAddedStream
                .Merge(notifications.CollectionRemovedStream)
                .Merge(notifications.CollectionPublicationsChangeStream.Select(_ => Unit.Default))
                .Subscribe(_ => LoadCollections()));
        }

        public IAccountSettings AccountSettings { get; }

        public IAppConfig AppConfig { get; }

        public IKindleBookshelfViewModel KindleBookshelfViewModel { get; }

        public ListTheme ListTheme => Ralmetra.Theme.AppTheme.Current.ListTheme;

        public ExtendedObservableCollection<IPublicationModel> Publications { get; } = new ExtendedObservableCollection<IPublicationModel>();

        public ExtendedObservableCollection<ICollectionModel> Collections { get; } = new ExtendedObservableCollection<ICollectionModel>();

        public ObservableCollection<SelectableItem<ShelfType>> SwitchItems { get; }

        public Option<SelectableItem<ShelfType>> SelectedShelfType => _selectedShelfType;

        public Option<ShelfType> ShelfType => _selectedShelfType.Map(item => item.Item);

        public ICommand AddCollectionCommand { get; }

        public ICommand OpenFiltersCommand { get; }

        public ICommand SwitchShelfViewTypeCommand { get; }

        public ICommand ToggleShelfViewTypeCommand { get; }

        public ICommand RefreshShelfCommand { get; }

        public ICommand PublicationTappedCommand { get; }

        public ICommand ShowPublicationOptionsCommand { get; }

        public ICommand CollectionSelectedCommand { get; }

        public ICommand ShowCollectionOptionsCommand { get; }

        public ICommand NavigateToTrashCommand { get; }

        public ICommand BookshelfEmptyViewActionCommand { get; }

        public IObservable<Guid> CollectionSelectedStream => _collectionSelected;

        public IObservable<Unit> TrashSelectedStream => _trashSelected;

        public IObservable<Guid> SelectPublicationToCollectionStream => _selectPublicationToCollection;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            private set => SetProperty(ref _isRefreshing, value);
        }

        public bool AreAnyPublications => Publications.Any();

        public bool ShowEmptyTemplate => ShelfType.Contains(Shelf.ShelfType.Books) && !AreAnyPublications;

        public bool AreAnyCollections => Collections.Any();

        public string NoCollectionsText => StringResources.NoCollectionsCanAddInfo;

        public bool CanShowCollectionsGrid => ShelfType.Contains(Shelf.ShelfType.Collections) && AccountSettings.ShelfViewType == ShelfViewType.Tile;

        public bool CanShowCollectionsList => ShelfType.Contains(Shelf.ShelfType.Collections) && AccountSettings.ShelfViewType == ShelfViewType.List;

        public bool CanAddNewCollection => ShelfType.Contains(Shelf.ShelfType.Collections);

        public bool CanRefreshCollections => ShelfType.Contains(Shelf.ShelfType.Collections) && !IsRefreshing;

        public bool CanRefreshPublications => ShelfType.Contains(Shelf.ShelfType.Books) && !IsRefreshing;

        public IEnumerable<IFilterChipModel> FilterChips
        {
            get => _filterChips;
            private set
            {
                if (SetProperty(ref _filterChips, value))
                {
                    RaisePropertyChanged(nameof(CanShowChips));
                }
            }
        }

        public bool CanShowChips => ShelfType.Contains(Shelf.ShelfType.Books) && FilterChips.Any();

        public string BookshelfEmptyViewText => StringResources.ShelfIsEmpty;

        public string BookshelfEmptyViewActionText => FilterChips.Any() ? null : StringResources.MainTabCatalogue;

        public void OnBecomeActive()
        {
            if (!_selectedShelfType.HasValue)
            {
                SelectShelfType(SwitchItems.First());
            }

            LoadPublications();
            LoadCollections();
        }

        public void OnResume()
        {
            LoadPublications();
            LoadCollections();
        }

        public void Reset()
        {
            foreach (var item in SwitchItems)
            {
                item.IsSelected = false;
            }

            _selectedShelfType = Option.None<SelectableItem<ShelfType>>();
            Publications.Clear();
            Collections.Clear();
            RaiseShelfTypeDependents();
        }

        private void SelectShelfType(SelectableItem<ShelfType> item)
        {
            foreach (var switchItem in SwitchItems)
            {
                switchItem.IsSelected = ReferenceEquals(switchItem, item);
            }

            _selectedShelfType = item.Some();
            RaiseShelfTypeDependents();
        }

        private void Refresh()
        {
            IsRefreshing = true;
            LoadPublications();
            LoadCollections();
            IsRefreshing = false;
        }

        private void LoadPublications()
        {
            var filters = AccountSettings.ActiveShelfFilters;
            var sortOrder = AccountSettings.ActiveShelfSortOrder;
            var publications = _realmFactory.GetRealmRepository<IPublicationRepository>(_realm).GetAllShelvePublications()
                .Where(publication => PassesFilters(publication, filters));
            var current = Publications.ToDictionary(model => model.Publication.LocalId);
            var models = _publicationModelFactory.BuildFromPublications(Sort(publications, sortOrder)).ToList();
            foreach (var model in models)
            {
                model.UpdateState(current.TryGetValue(model.Publication.LocalId, out var old) ? old.Some() : Option.None<IPublicationModel>());
            }

            Publications.Clear();
            foreach (var model in models)
            {
                Publications.Add(model);
            }

            FilterChips = _chipModelFactory.BuildChipModels(filters);
            RaisePropertyChanged(nameof(AreAnyPublications));
            RaisePropertyChanged(nameof(ShowEmptyTemplate));
            RaisePropertyChanged(nameof(BookshelfEmptyViewActionText));
        }

        private void LoadCollections()
        {
            var shelves = _realmFactory.GetRealmRepository<IShelfRepository>(_realm).GetAllVisibleShelves().ToList();
            Collections.Clear();
            foreach (var shelf in shelves)
            {
                Collections.Add(new CollectionModel(shelf, _coverService));
            }

            RaisePropertyChanged(nameof(AreAnyCollections));
        }

        /// <summary>
        /// Read and Unread narrow the list only when one of them is set alone; a title counts as
        /// read once it was opened or has reading progress.
        /// </summary>
        private static bool PassesFilters(IPublication publication, ShelfFilterKind filters)
        {
            var read = filters.HasFlag(ShelfFilterKind.Read);
            if (read != filters.HasFlag(ShelfFilterKind.Unread)
                && read != (publication.LastAccess.HasValue || publication.Progress > 0))
            {
                return false;
            }

            return !filters.HasFlag(ShelfFilterKind.OnlyDownloaded) || publication.HasAnyDownloadedContent();
        }

        private static IEnumerable<IPublication> Sort(IEnumerable<IPublication> publications, ShelfSortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case ShelfSortOrder.ByLastReadDateDsc:
                    return publications.OrderByDescending(p => p.LastAccess.ValueOr(DateTimeOffset.MinValue));
                case ShelfSortOrder.OldestFirst:
                    return publications.OrderBy(p => p.FirstDownloadDate);
                case ShelfSortOrder.ByDownloadDate:
                    return publications.OrderByDescending(p => p.DownloadDate);
                case ShelfSortOrder.ByPurchaseDate:
                    return publications.OrderByDescending(p => p.FirstDownloadDate);
                case ShelfSortOrder.ByAuthor:
                    return publications.OrderBy(p => p.Author, StringComparer.CurrentCultureIgnoreCase);
                case ShelfSortOrder.ByTitle:
                    return publications.OrderBy(p => p.Title, StringComparer.CurrentCultureIgnoreCase);
                default:
                    return publications.OrderByDescending(p => p.LastAccess.Map(access => access > p.DownloadDate ? access : p.DownloadDate).ValueOr(p.DownloadDate));
            }
        }

        /// <summary>
        /// A new collection is named in the collection name dialog and created with the accepted
        /// name, and its titles are then picked; a cancelled dialog creates nothing.
        /// </summary>
        private void AddCollection()
        {
            _subscriptions.Add(_container.Resolve<IRalmetraDialogService>().ShowInputCollectionDialog()
                .Where(result => result.HasResult)
                .Subscribe(result =>
                {
                    var collectionId = _container.Resolve<ICollectionService>().CreateCollection(result.Result);
                    LoadCollections();
                    _selectPublicationToCollection.OnNext(collectionId);
                }));
        }

        private void RaiseShelfTypeDependents()
        {
            RaisePropertyChanged(nameof(SelectedShelfType));
            RaisePropertyChanged(nameof(ShelfType));
            RaisePropertyChanged(nameof(ShowEmptyTemplate));
            RaisePropertyChanged(nameof(CanShowCollectionsGrid));
            RaisePropertyChanged(nameof(CanShowCollectionsList));
            RaisePropertyChanged(nameof(CanAddNewCollection));
            RaisePropertyChanged(nameof(CanRefreshCollections));
            RaisePropertyChanged(nameof(CanRefreshPublications));
            RaisePropertyChanged(nameof(CanShowChips));
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            _collectionSelected.OnCompleted();
            _trashSelected.OnCompleted();
            _selectPublicationToCollection.OnCompleted();
            _realm.Dispose();
        }
    }
}
