using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Publication;
using Ralmetra.Shelf.Collection;
using Ralmetra.Theme;
using Optional.Unsafe;
using Prism.Commands;
using Prism.Mvvm;
using Realms;
using static Ralmetra.Events.Options.PublicationOptionEvents;

namespace Ralmetra.Options.Publication;

/// <summary>
/// The collections a title can be put in, those holding it selected: a tap puts it in or takes
/// it out; a new collection, named in NewCollectionModel, is created holding the title.
/// </summary>
public class CollectionChooseViewModel : BindableBase, ICollectionChooseViewModel, IDisposable
{
    private readonly IContainer _container;
    private readonly IRealmFactory _realmFactory;
    private readonly Realm _realm;
    private readonly ICoverService _coverService;
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    private bool _isRefreshing;

    public CollectionChooseViewModel(IContainer container, Guid publicationId)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _realmFactory = container.Resolve<IRealmFactory>();
        _realm = _realmFactory.GetInstance();
        _coverService = container.Resolve<ICoverService>();
        AccountSettings = _realmFactory.GetRealmRepository<ISettingsRepository>(_realm).Account;
        Publication = _realmFactory.GetRealmRepository<IPublicationRepository>(_realm).GetPublicationById(publicationId).ValueOrFailure();
        NewCollectionModel = container.Resolve<ICollectionNameEditModel>();

        CollectionTappedCommand = new DelegateCommand<ICollectionModel>(ToggleCollection);
        AddCollectionCommand = new DelegateCommand(() => NewCollectionModel.ValidateInputCommand.Execute(null));
        OnCloseCommand = new DelegateCommand(PublicationOptionsCloseRequest.Publish);
        RefreshShelfCommand = new DelegateCommand(LoadCollections);
        ToggleShelfViewTypeCommand = new DelegateCommand(() =>
            container.Resolve<ISettingsWriter>().WriteSettings((IAccountSettings account) => account.ToggleShelfViewType()));

        _subscriptions.Add(NewCollectionModel.ResultStream
            .Where(result => result.HasResult)
            .Subscribe(result => AddToNewCollection(result.Result)));
        LoadCollections();
    }

    public IPublication Publication { get; }

    public IAccountSettings AccountSettings { get; }

    public ListTheme ListTheme => Ralmetra.Theme.AppTheme.Current.ListTheme;

    public ExtendedObservableCollection<ICollectionModel> Collections { get; } = new ExtendedObservableCollection<ICollectionModel>();

    public ICollectionNameEditModel NewCollectionModel { get; }

    public ICommand CollectionTappedCommand { get; }

    public ICommand AddCollectionCommand { get; }

    public ICommand OnCloseCommand { get; }

    public ICommand ToggleShelfViewTypeCommand { get; }

    public ICommand RefreshShelfCommand { get; }

    public bool IsRefreshing
    {
        get => _isRefreshing;
        private set => SetProperty(ref _isRefreshing, value);
    }

    public bool AreAnyCollections => Collections.Any();

    private void LoadCollections()
    {
        IsRefreshing = true;
        Collections.Clear();
        foreach (var shelf in _realmFactory.GetRealmRepository<IShelfRepository>(_realm).GetAllVisibleShelves())
        {
            var model = new CollectionModel(shelf, _coverService);
            if (shelf.Publications.Any(p => p.LocalId == Publication.LocalId))
            {
                model.ToggleSelection();
            }

            Collections.Add(model);
        }

        IsRefreshing = false;
        RaisePropertyChanged(nameof(AreAnyCollections));
    }

    private void ToggleCollection(ICollectionModel collection)
    {
        if (_container.Resolve<ICollectionService>().AddOrRemoveBookFromCollection(collection.Shelf.LocalId, Publication.LocalId))
        {
            collection.ToggleSelection();
            collection.OnCoversChanged();
        }
    }

    private void AddToNewCollection(string name)
    {
        var collections = _container.Resolve<ICollectionService>();
        collections.AddPublicationToCollection(collections.CreateCollection(name), Publication.LocalId);
        LoadCollections();
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
        _realm.Dispose();
    }
}
