using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows.Input;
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
using Ralmetra.Shelf.Publication;
using Ralmetra.Theme;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Realms;

namespace Ralmetra.Shelf.Collection
{
    /// <summary>
    /// One collection's titles, the trash, or (Select) every title on the shelf with those in the
    /// collection selected, where a tap adds the title to the collection or takes it out.
    /// </summary>
    public class CollectionDetailsViewModel : BindableBase, ICollectionDetailsViewModel, IDisposable
    {
        private readonly IContainer _container;
        private readonly IRealmFactory _realmFactory;
        private readonly Realm _realm;
        private readonly IPublicationModelFactory _publicationModelFactory;
        private readonly Subject<Unit> _goBackRequests = new Subject<Unit>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private Option<IShelf> _shelf;
        private CollectionViewType _viewType;
        private bool _loadDataInProgress;

        public CollectionDetailsViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _realmFactory = container.Resolve<IRealmFactory>();
            _realm = _realmFactory.GetInstance();
            AccountSettings = _realmFactory.GetRealmRepository<ISettingsRepository>(_realm).Account;
            _publicationModelFactory = container.Resolve<IPublicationModelFactory>();

            GoBackCommand = new DelegateCommand(() => _goBackRequests.OnNext(Unit.Default));
            RefreshShelfCommand = new DelegateCommand(Reload);
            ToggleShelfViewTypeCommand = new DelegateCommand(() =>
                container.Resolve<ISettingsWriter>().WriteSettings((IAccountSettings account) => account.ToggleShelfViewType()));
            PublicationTappedCommand = new DelegateCommand<IPublicationModel>(OnPublicationTapped);
            ShowPublicationOptionsCommand = new DelegateCommand<IPublicationModel>(model =>
                _subscriptions.Add(ShelfPublicationActions.ShowOptions(container, model)));
            _subscriptions.Add(ShelfPublicationActions.FollowDownloads(container, Publications));
        }

        public IAccountSettings AccountSettings { get; }

        public ListTheme ListTheme => Ralmetra.Theme.AppTheme.Current.ListTheme;

        public ExtendedObservableCollection<IPublicationModel> Publications { get; } = new ExtendedObservableCollection<IPublicationModel>();

        public ICommand PublicationTappedCommand { get; }

        public ICommand ShowPublicationOptionsCommand { get; }

        public ICommand ToggleShelfViewTypeCommand { get; }

        public ICommand RefreshShelfCommand { get; }

        public ICommand GoBackCommand { get; }

        public bool IsRefreshing => LoadDataInProgress;

        public bool AreAnyPublications => Publications.Any();

        public bool ShowEmptyTemplate => !AreAnyPublications;

        public bool CanShowEmptyMessage => !LoadDataInProgress && !AreAnyPublications;

        public Option<IShelf> Shelf => _shelf;

        public IObservable<Unit> GoBackRequestStream => _goBackRequests;

        public string Name => ViewType == CollectionViewType.Trash
            ? StringResources.Trash
            : _shelf.Map(shelf => shelf.Name).ValueOr(string.Empty);

        public CollectionViewType ViewType
        {
            get => _viewType;
            private set => SetProperty(ref _viewType, value);
        }

        public string EmptyListMessage => ViewType == CollectionViewType.Trash
            ? StringResources.ShelfIsEmpty
            : StringResources.BookshelvesPickBooksForCollection;

        public bool LoadDataInProgress
        {
            get => _loadDataInProgress;
            private set => SetProperty(ref _loadDataInProgress, value);
        }

        public void LoadShelf(Guid shelfId) => Load(CollectionViewType.Details, shelfId.Some());

        public void SelectPublications(Guid shelfId) => Load(CollectionViewType.Select, shelfId.Some());

        public void LoadTrash() => Load(CollectionViewType.Trash, Option.None<Guid>());

        public void Clear()
        {
            _shelf = Option.None<IShelf>();
            Publications.Clear();
            RaiseListDependents();
        }

        private void Load(CollectionViewType viewType, Option<Guid> shelfId)
        {
            ViewType = viewType;
            _shelf = shelfId.FlatMap(id => _realmFactory.GetRealmRepository<IShelfRepository>(_realm).GetShelfById(id));
            Reload();
        }

        private void Reload()
        {
            LoadDataInProgress = true;
            var publications = _realmFactory.GetRealmRepository<IPublicationRepository>(_realm);
            var list = ViewType switch
            {
                CollectionViewType.Trash => publications.GetTrashedPublications(),
                CollectionViewType.Select => publications.GetAllShelvePublications(),
                _ => _shelf.Map(shelf => shelf.Publications.Where(p => !p.IsTrashed)).ValueOr(Enumerable.Empty<IPublication>()),
            };

            Publications.Clear();
            foreach (var model in _publicationModelFactory.BuildFromPublications(list.ToList()))
            {
                if (ViewType == CollectionViewType.Select && _shelf.Exists(shelf => shelf.Publications.Any(p => p.LocalId == model.Publication.LocalId)))
                {
                    model.ToggleSelection();
                }

                Publications.Add(model);
            }

            LoadDataInProgress = false;
            RaiseListDependents();
        }

        /// <summary>
        /// A tap opens the title (or starts its download); choosing titles for a collection adds the tapped title to it or takes it out.
        /// </summary>
        private void OnPublicationTapped(IPublicationModel model)
        {
            if (ViewType != CollectionViewType.Select)
            {
                _subscriptions.Add(ShelfPublicationActions.Open(_container, _realm, model));
                return;
            }

            _shelf.MatchSome(shelf =>
            {
                if (_container.Resolve<ICollectionService>().AddOrRemoveBookFromCollection(shelf.LocalId, model.Publication.LocalId))
                {
                    model.ToggleSelection();
                }
            });
        }

        private void RaiseListDependents()
        {
            RaisePropertyChanged(nameof(Shelf));
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(EmptyListMessage));
            RaisePropertyChanged(nameof(IsRefreshing));
            RaisePropertyChanged(nameof(AreAnyPublications));
            RaisePropertyChanged(nameof(ShowEmptyTemplate));
            RaisePropertyChanged(nameof(CanShowEmptyMessage));
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            _goBackRequests.OnCompleted();
            _realm.Dispose();
        }
    }
}
