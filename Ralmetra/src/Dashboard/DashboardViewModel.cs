using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Events.Dashboard;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.PersonalizedLists;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.UI;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Publication;
using Ralmetra.ViewModels;
using Realms;

namespace Ralmetra.Dashboard;

/// <summary>
/// The dashboard: the header stats, the subscription panels, the books read last and the
/// personalized lists. Navigating to it loads the header, the books and the lists; while it is
/// active, the end of every sync reloads the panels, the header and the books, and changes of the
/// shelf reload the books. A user who has just logged in gets fresh lists.
/// </summary>
public class DashboardViewModel : ViewModelBase, IDashboardViewModel, IDisposable
{
    private readonly IContainer _container;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly SerialDisposable _activeSubscriptions = new();
    private readonly Subject<Unit> _scrollLastReadToBeginning = new();
    private readonly IAppConfig _appConfig;
    private readonly Realm _realm;
    private string _headerTitle = string.Empty;
    private string _headerValue = string.Empty;
    private bool _hasLastReadItems;
    private bool _canShowPersonalizedList = true;

    public DashboardViewModel(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _realm = container.Resolve<IRealmFactory>().GetInstance();

        Panels = new ExtendedObservableCollection<IDashboardPanelModel>();
        LastReadItems = new ObservableCollection<IPublicationModel>();
        PersonalizedListItems = new ExtendedObservableCollection<PersonalizedPublicationListDto>();

        LocalPublicationSelectedCommand = new DelegateCommand<IPublicationModel>(OpenPublication);
        RemotePublicationSelectedCommand = new DelegateCommand<PersonalizedPublicationDto>(OpenInCatalogue);
        ShowPublicationOptionsCommand = new DelegateCommand<IPublicationModel>(ShowPublicationOptions);
        AvatarTappedCommand = new DelegateCommand(() => TabsController.RequestTab(MainScreenTab.Dashboard, MainScreenTab.MainMenu));
        HeaderValueTappedCommand = new DelegateCommand(OnHeaderValueTapped);

        _appConfig = Repository<ISettingsRepository>().AppConfig;
        _appConfig.PropertyChanged += OnAppConfigChanged;
    }

    public ExtendedObservableCollection<IDashboardPanelModel> Panels { get; }

    public ICommand LocalPublicationSelectedCommand { get; }

    public ICommand RemotePublicationSelectedCommand { get; }

    public ObservableCollection<IPublicationModel> LastReadItems { get; }

    public bool HasLastReadItems
    {
        get => _hasLastReadItems;
        private set => SetProperty(ref _hasLastReadItems, value);
    }

    public ExtendedObservableCollection<PersonalizedPublicationListDto> PersonalizedListItems { get; }

    public ICommand AvatarTappedCommand { get; }

    public ICommand ShowPublicationOptionsCommand { get; }

    public string HeaderTitle
    {
        get => _headerTitle;
        private set => SetProperty(ref _headerTitle, value);
    }

    public string HeaderValue
    {
        get => _headerValue;
        private set => SetProperty(ref _headerValue, value);
    }

    public ICommand HeaderValueTappedCommand { get; }

    public IObservable<Unit> ScrollLastReadToBeginningStream => _scrollLastReadToBeginning.AsObservable();

    /// <summary>
    /// False while the lists are being fetched: the view shows a spinner in their place.
    /// </summary>
    public bool CanShowPersonalizedList
    {
        get => _canShowPersonalizedList;
        private set => SetProperty(ref _canShowPersonalizedList, value);
    }

    private IMainScreenTabsController TabsController => _container.Resolve<IMainScreenTabsController>();

    private IPersonalizedListsService PersonalizedListsService => _container.Resolve<IPersonalizedListsService>();

    public void OnNavigatedTo()
    {
        DashboardViewEvents.DashboardOpened.Publish();
        LoadHeader();
        LoadLastRead();
        LoadPersonalizedLists();
    }

    public void OnBecomeActive()
    {
        var publicationNotifications = _container.Resolve<IPublicationNotificationService>();
        _activeSubscriptions.Disposable = new CompositeDisposable(
            _container.Resolve<ISyncManager>().IsSynchronizing
                .Where(isSynchronizing => !isSynchronizing)
                .ObserveOnUI()
                .Subscribe(_ => OnSyncEnded(), e => this.LogError(nameof(DashboardViewModel), e)),
            publicationNotifications.PublicationForceRefreshStream.Select(_ => Unit.Default)
                .Merge(publicationNotifications.TrashesChangeStream)
                .Merge(publicationNotifications.PublicationRemovedStream)
                .ObserveOnUI()
                .Subscribe(_ => LoadLastRead(), e => this.LogError(nameof(DashboardViewModel), e)),
            _container.Resolve<ICoverDownloadService>().CoverDownloadedStream
                .ObserveOnUI()
                .Subscribe(_ => LastReadItems.ToList().ForEach(model => model.OnCoverDownloaded()), e => this.LogError(nameof(DashboardViewModel), e)),
            EventsHub.EventsStream<DashboardViewEvents.PanelActionRequested>()
                .ObserveOnUI()
                .Subscribe(request => OnPanelAction(request.Kind), e => this.LogError(nameof(DashboardViewModel), e)));
    }

    public void OnBecomeInactive()
    {
        _activeSubscriptions.Disposable = Disposable.Empty;
    }

    private void OnSyncEnded()
    {
        LoadPanels();
        LoadHeader();
        LoadLastRead();
    }

    private void LoadPanels()
    {
        var unlimitedInfo = Repository<IUnlimitedInfoRepository>().GetCurrent();
        _container.Resolve<IDashboardPanelService>().ProvidePanels(unlimitedInfo)
            .ObserveOnUI()
            .Subscribe(panels =>
            {
                Panels.Clear();
                panels.ToList().ForEach(Panels.Add);
            }, e => this.LogError(nameof(DashboardViewModel), e))
            .DisposeWith(_subscriptions);
    }

    private void LoadHeader()
    {
        _container.Resolve<IHeaderStatsService>().LoadInfo()
            .ObserveOnUI()
            .Subscribe(info =>
            {
                HeaderTitle = info.title;
                HeaderValue = info.value;
            }, e => this.LogError(nameof(DashboardViewModel), e))
            .DisposeWith(_subscriptions);
    }

    private void LoadLastRead()
    {
        var recentlyRead = _container.Resolve<IPublicationAvailabilityService>().AvailableRecentlyRead(Repository<IPublicationRepository>());
        var models = _container.Resolve<IPublicationModelFactory>().BuildFromPublications(recentlyRead).ToList();
        var firstChanged = models.FirstOrDefault()?.Publication.LocalId != LastReadItems.FirstOrDefault()?.Publication.LocalId;

        LastReadItems.Clear();
        models.ForEach(LastReadItems.Add);
        HasLastReadItems = LastReadItems.Count > 0;
        if (firstChanged)
        {
            _scrollLastReadToBeginning.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Stored lists are shown while they are valid; without any, or once they expired, they are
    /// fetched again.
    /// </summary>
    private void LoadPersonalizedLists()
    {
        var lists = PersonalizedListsService.GetAllValidLocal(Repository<IPersonalizedListsRepository>()).ToList();
        ShowPersonalizedLists(lists);
        if (lists.Count == 0 || PersonalizedListsService.IsExpired())
        {
            RefreshPersonalizedLists();
        }
    }

    private void RefreshPersonalizedLists()
    {
        CanShowPersonalizedList = false;
        PersonalizedListsService.Refresh()
            .ObserveOnUI()
            .Finally(() => CanShowPersonalizedList = true)
            .Subscribe(_ => ShowPersonalizedLists(PersonalizedListsService.GetAllValidLocal(Repository<IPersonalizedListsRepository>())),
                e => this.LogError(nameof(DashboardViewModel), e))
            .DisposeWith(_subscriptions);
    }

    private void ShowPersonalizedLists(IEnumerable<PersonalizedPublicationListDto> lists)
    {
        PersonalizedListItems.Clear();
        lists.ToList().ForEach(PersonalizedListItems.Add);
    }

    private void OnAppConfigChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IAppConfig.IsUserLoggedIn) && _appConfig.IsUserLoggedIn)
        {
            RefreshPersonalizedLists();
        }
    }

    private void OnHeaderValueTapped()
    {
        TabsController.RequestTab(MainScreenTab.Dashboard,
            _container.Resolve<IHeaderStatsService>().ShouldOpenCatalogOnValueTapped() ? MainScreenTab.Catalogue : MainScreenTab.Shelves);
    }

    private void OpenPublication(IPublicationModel model)
    {
        _container.Resolve<IPublicationOpenHandler>()
            .OpenOrDownload(model, Repository<IUnlimitedInfoRepository>().GetCurrent())
            .Subscribe(_ => { }, e => this.LogError(nameof(DashboardViewModel), e))
            .DisposeWith(_subscriptions);
    }

    private void OpenInCatalogue(PersonalizedPublicationDto publication)
    {
        TabsController.RequestCatalogueTab(publication.CatalogueUrl, MainScreenTab.Dashboard);
    }

    private void ShowPublicationOptions(IPublicationModel model)
    {
        _container.Resolve<IAppNavigationService>()
            .NavigateTo(Constants.Views.PublicationOptionsView, new NavigationParameters { { "PublicationId", model.Publication.LocalId } })
            .Subscribe(_ => { }, e => this.LogError(nameof(DashboardViewModel), e))
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// The panels' buttons: a sync, a device recycle, or the screen where the user acts on the
    /// subscription.
    /// </summary>
    private void OnPanelAction(PanelAction action)
    {
        this.LogDebug($"{nameof(OnPanelAction)} {action}");
        switch (action)
        {
            case PanelAction.Sync:
                _container.Resolve<ISyncManager>().Synchronize(Mobile.Domain.SyncRequest.SyncAllRequest())
                    .Subscribe(_ => { }, e => this.LogError(nameof(DashboardViewModel), e))
                    .DisposeWith(_subscriptions);
                break;
            case PanelAction.RecycleDevice:
                _container.Resolve<IDeviceManager>().Recycle()
                    .Subscribe(_ => { }, e => this.LogError(nameof(DashboardViewModel), e))
                    .DisposeWith(_subscriptions);
                break;
            case PanelAction.OpenCatalogue:
                TabsController.RequestTab(MainScreenTab.Dashboard, MainScreenTab.Catalogue);
                break;
            default:
                _container.Resolve<IAppNavigationService>().NavigateTo(Constants.Views.PriceListView)
                    .Subscribe(_ => { }, e => this.LogError(nameof(DashboardViewModel), e))
                    .DisposeWith(_subscriptions);
                break;
        }
    }

    /// <summary>
    /// The view model reads through its own realm, opened on the thread that builds it (the UI
    /// thread) and closed with it.
    /// </summary>
    private T Repository<T>() where T : IRealmRepository =>
        _container.Resolve<IRealmFactory>().GetRealmRepository<T>(_realm);

    public void Dispose()
    {
        _appConfig.PropertyChanged -= OnAppConfigChanged;
        _activeSubscriptions.Dispose();
        _subscriptions.Dispose();
        _scrollLastReadToBeginning.Dispose();
        _realm.Dispose();
    }
}
