using Ralmetra.ChooseCountry;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Password;
using Ralmetra.Handlers;
using Ralmetra.Kindle.Sync;
using Ralmetra.Main;
using Ralmetra.MainMenu;
using Ralmetra.MainMenu.LegalInfo;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Common.Properties;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Navigation;
using Ralmetra.Properties;
using Ralmetra.SignIn;
using Ralmetra.Options.Collection;
using Ralmetra.Options.Publication;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Publication;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.Shelf.Filters;
using Ralmetra.Shelf.Publication;
using Ralmetra.ViewModels;
using Ralmetra.Views;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Services;

namespace Ralmetra
{
    /// <summary>
    /// The app's own registrations, called by ContainerIniter.RegisterCommonDependencies: one
    /// navigation service over the Mopups popup stack, the app's event handlers (started by
    /// EventHandlers.Init), the resolver synchronizer, the app-state notifications, the stored app info and the screens'
    /// view models. Pages are registered as Page under their name in Constants.Views.
    /// </summary>
    public static class AppModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            container.RegisterConstant(MopupService.Instance);
            var navigation = new System.Lazy<AppNavigationService>(() => new AppNavigationService(container));
            container.RegisterType<IAppNavigationService>(() => navigation.Value);
            container.RegisterType<IHandleEvent>(() => UnableToDecryptStreamHandler.Instance, nameof(UnableToDecryptStreamHandler));

            var resolverSynchronizer = new System.Lazy<ResolverSynchronizer>(() => new ResolverSynchronizer(container));
            container.RegisterType<IResolverSynchronizer>(() => resolverSynchronizer.Value);
            container.RegisterType<IAppStateNotificationService>(() => AppStateNotificationService.Instance);
            container.RegisterType<IAppStateNotificationController>(() => AppStateNotificationService.Instance);
            container.RegisterType<IAppInfoStorage>(() => new AppInfoStorage(container.Resolve<IAppInfoService>()));
            container.RegisterType<Theme.IAppThemeProvider>(() => new Theme.AppThemeProvider());
            container.RegisterType<IWelcomeViewModel>(() => new WelcomeViewModel(container));
            container.RegisterType<Page>(() => new WelcomeView(container.Resolve<IWelcomeViewModel>()), Constants.Views.WelcomeView);
            container.RegisterType(() => new MainViewModel(container));
            container.RegisterType<Page>(() => new MainView(container.Resolve<MainViewModel>()), Constants.Views.MainView);

            container.RegisterType<IConnectionSettings>(() => new ConnectionSettings(container.Resolve<ISettingsReader>()));
            container.RegisterType<IConnectionFactory>(() => ConnectionFactory.Instance);
            var connectivity = new System.Lazy<Mobile.Sync.Connectivity>(() => new Mobile.Sync.Connectivity());
            container.RegisterType<Mobile.Sync.IConnectivity>(() => connectivity.Value);
            container.RegisterType<IKindleConnectivity>(() => connectivity.Value);
            container.RegisterType<IResolverProperties>(() => new ResolverProperties(Settings.Instance));
            var mainScreenTabs = new System.Lazy<MainScreenTabsService>(() => new MainScreenTabsService());
            container.RegisterType<IMainScreenTabsService>(() => mainScreenTabs.Value);
            container.RegisterType<IMainScreenTabsController>(() => mainScreenTabs.Value);
            var openAppUrlEventsHandler = new System.Lazy<OpenAppUrlEventsHandler>(() => new OpenAppUrlEventsHandler(container));
            container.RegisterType<IOpenAppUrlEventsHandler>(() => openAppUrlEventsHandler.Value);
            container.RegisterType<IHandleEvent>(() =>
            {
                openAppUrlEventsHandler.Value.Init();
                return openAppUrlEventsHandler.Value;
            }, nameof(OpenAppUrlEventsHandler));
            var pushToMainScreenHandler = new System.Lazy<PushToMainScreenHandler>(() => new PushToMainScreenHandler(container));
            container.RegisterType<IHandleEvent>(() => pushToMainScreenHandler.Value, nameof(PushToMainScreenHandler));
            var countdownFinishedHandler = new System.Lazy<CountdownFinishedHandler>(() => new CountdownFinishedHandler(container));
            container.RegisterType<IHandleEvent>(() => countdownFinishedHandler.Value, nameof(CountdownFinishedHandler));
            var increaseFontSizeHandler = new System.Lazy<Handlers.Viewer.IncreaseFortSizeHandler>(() => new Handlers.Viewer.IncreaseFortSizeHandler(container));
            container.RegisterType<IHandleEvent>(() => increaseFontSizeHandler.Value, nameof(Handlers.Viewer.IncreaseFortSizeHandler));
            var decreaseFontSizeHandler = new System.Lazy<Handlers.Viewer.DecreaseFontSizeHandler>(() => new Handlers.Viewer.DecreaseFontSizeHandler(container));
            container.RegisterType<IHandleEvent>(() => decreaseFontSizeHandler.Value, nameof(Handlers.Viewer.DecreaseFontSizeHandler));
            container.RegisterType<Sync.IPreparingContentErrorService>(() => Sync.PreparingContentErrorService.Instance);
            container.RegisterType<IHandleEvent>(() => Sync.PreparingContentErrorService.Instance, nameof(Sync.PreparingContentErrorService));
            var kindleSyncRequests = new System.Lazy<Kindle.Domain.KindleSyncRequestService>(() => new Kindle.Domain.KindleSyncRequestService());
            container.RegisterType<Kindle.Domain.IKindleSyncRequestService>(() => kindleSyncRequests.Value);
            container.RegisterType<Kindle.Domain.IKindleSyncRequestController>(() => kindleSyncRequests.Value);
            var kindleSyncHandler = new System.Lazy<Kindle.Sync.KindleSyncHandler>(() => new Kindle.Sync.KindleSyncHandler(container));
            container.RegisterType<Kindle.Sync.IKindleSyncHandler>(() => kindleSyncHandler.Value);
            var kindleTransferHandler = new System.Lazy<Kindle.Sync.KindleTransferHandler>(() => new Kindle.Sync.KindleTransferHandler());
            container.RegisterType<Kindle.Sync.IKindleTransferHandler>(() => kindleTransferHandler.Value);
            container.RegisterType<Shelf.KindleFilters.IKindleShelfFiltersViewModel>(() => new Shelf.KindleFilters.KindleShelfFiltersViewModel(container));
            container.RegisterType<Shelf.KindleInformation.IKindleShelfInformationViewModel>(() => new Shelf.KindleInformation.KindleShelfInformationViewModel());
            var searchService = new System.Lazy<Search.SearchService>(() => new Search.SearchService(container));
            container.RegisterType<Search.ISearchClientFactory>(() => new Search.SearchClientFactory(container.Resolve<Mobile.Db.Settings.ISettingsReader>()));
            container.RegisterType<Search.ISearchService>(() => searchService.Value);
            container.RegisterType<Search.ISearchViewModel>(() => new Search.SearchViewModel(container));
            container.RegisterType<Search.ISearchDetailsViewModel>(() => new Search.SearchDetailsViewModel(container));
            container.RegisterType<Search.ISearchTabViewModel>(() => new Search.SearchTabViewModel(container));
            container.RegisterType<Store.ITrialValidator>(() => new Store.TrialValidator(container));
            container.RegisterType<Store.IStoreViewModel>(() => new Store.StoreViewModel(container));
            container.RegisterType<Store.IMainStoreViewModel>(() => new Store.MainStoreViewModel(container));
            container.RegisterType<IUnlimitedManager>(() => UnlimitedManager.Instance);
            var userManager = new System.Lazy<AppUserManager>(() => new AppUserManager(container));
            container.RegisterType<IUserManager>(() => userManager.Value);
            container.RegisterType<ILoginViewModel>(() => new LoginViewModel(container));
            container.RegisterType<IRegisterViewModel>(() => new RegisterViewModel(container));
            container.RegisterType<IOperatorChooseViewModel>(() => new OperatorChooseViewModel(container.Resolve<IAppNavigationService>()));
            container.RegisterType<IAppLoginViewModel>(() => new AppLoginViewModel(container));
            container.RegisterType<Page>(() => new AppLoginView(container.Resolve<IAppLoginViewModel>()), Constants.Views.AppLoginView);
            container.RegisterType<Page>(() => new ContentPage { Content = new OperatorChooseView(), BindingContext = container.Resolve<IOperatorChooseViewModel>() }, Constants.Views.OperatorChooseView);
            container.RegisterType<ICountryChooseDialogService>(() => new CountryChooseDialogService(container.Resolve<IPopupNavigation>()));
            container.RegisterType<IChooseCountryViewModel>(() => new ChooseCountryViewModel(container));
            container.RegisterType<Page>(() => new ChooseCountryView(container.Resolve<IChooseCountryViewModel>()), Constants.Views.ChooseCountryView);
            var collectionService = new System.Lazy<CollectionService>(() => new CollectionService(container));
            container.RegisterType<ICollectionService>(() => collectionService.Value);
            container.RegisterType<ISyncRequestService>(() => SyncRequestService.Instance);
            container.RegisterType<ISyncRequestController>(() => SyncRequestService.Instance);
            container.RegisterType<Sync.ISyncHandler>(() => new Sync.SyncHandler(container));
            container.RegisterType<ICoverService>(() => CoverService.Create(container));
            container.RegisterType<IPublicationMetaService>(() => PublicationMetaService.Create(container));
            container.RegisterType<IPublicationRatingService>(() => PublicationRatingService.Create(container));
            container.RegisterType<IPublicationRemoveWorkflow>(() => new PublicationRemoveWorkflow(container));
            container.RegisterType<IPublicationModelFactory>(() => new PublicationModelFactory(container));
            container.RegisterType<ISteadyPublicationCoverModel, SteadyPublicationCoverModel>();
            container.RegisterType<IFilterChipModel, FilterChipModel>();
            var chipModelFactory = new System.Lazy<FiltersChipModelFactory>(() => new FiltersChipModelFactory());
            container.RegisterType<IFiltersChipModelFactory>(() => chipModelFactory.Value);
            container.RegisterType<IShelfFilterModel, ShelfFilterModel>();
            container.RegisterType<IShelfFilterViewModel>(() => new ShelfFiltersViewModel(container));
            container.RegisterType<ICollectionNameEditModel>(() => new CollectionNameEditModel(container));
            container.RegisterType<ICollectionDetailsViewModel>(() => new CollectionDetailsViewModel(container));
            container.RegisterType<IBookshelfViewModel>(() => new BookshelfViewModel(container));
            container.RegisterType<IBookshelfTabViewModel>(() => new BookshelfTabViewModel(container));
            container.RegisterType<ISubMenuFlowController>(() => new SubMenuFlowController(container));
            container.RegisterType<IOptionListViewModel, OptionListViewModel>();
            container.RegisterType<IRatingViewModel, RatingViewModel>();
            container.RegisterType<Options.Publication.MainOptionsViews.SubMenu.Review.IReviewViewModel, Options.Publication.MainOptionsViews.SubMenu.Review.ReviewViewModel>();
            container.RegisterType<Options.Publication.MainOptionsViews.SubMenu.Sharing.ISharingViewModel, Options.Publication.MainOptionsViews.SubMenu.Sharing.SharingViewModel>();
            container.RegisterType<Page>(() => new PublicationOptionsView { BindingContext = container.Resolve<PublicationOptionsViewModel>() }, Constants.Views.PublicationOptionsView);
            container.RegisterType<IPublicationOptionsViewModel>(() => new PublicationOptionsViewModel(container));
            container.RegisterType<IMainCollectionOptionsViewModel, MainCollectionOptionsViewModel>();
            container.RegisterType<IPublicationChooseViewModel, PublicationChooseViewModel>();
            container.RegisterType<ICollectionOptionsViewModel>(() => new CollectionOptionsViewModel(container));
            container.RegisterType<Page>(() => new ShelfFiltersView(container.Resolve<IShelfFilterViewModel>()), Constants.Views.ShelfFiltersView);
            container.RegisterType<Page>(() => new CollectionOptionsView { BindingContext = container.Resolve<ICollectionOptionsViewModel>() }, Constants.Views.CollectionOptionsView);
            container.RegisterType<Page>(() => new Shelf.KindleFilters.KindleShelfFiltersView(container.Resolve<Shelf.KindleFilters.IKindleShelfFiltersViewModel>()), Constants.Views.KindleShelfFiltersView);
            var dashboardPanelService = new System.Lazy<Dashboard.DashboardPanelService>(() => new Dashboard.DashboardPanelService(container.Resolve<Mobile.Common.IPlatformInfo>()));
            container.RegisterType<Dashboard.IDashboardPanelService>(() => dashboardPanelService.Value);
            container.RegisterType<Dashboard.IHeaderStatsService>(() => new Dashboard.HeaderStatsService(container));
            var personalizedListsService = new System.Lazy<Dashboard.PersonalizedListsService>(() => new Dashboard.PersonalizedListsService(container));
            container.RegisterType<Dashboard.IPersonalizedListsService>(() => personalizedListsService.Value);
            container.RegisterType<Mobile.Domain.Publications.ITimeStatsService>(() => new Mobile.Domain.Publications.TimeStatsService(container.Resolve<Mobile.Db.DataAccess.IRealmFactory>().GetInstance()));
            var syncManager = new System.Lazy<ISyncManager>(() => SyncManager.Create(container));
            container.RegisterType<ISyncManager>(() => syncManager.Value);
            container.RegisterType<Dashboard.IDashboardViewModel>(() => new Dashboard.DashboardViewModel(container));
            container.RegisterType<Core.Utils.Client.IDateTimeOffsetService>(() => Core.Utils.Client.DateTimeOffsetService.Instance);
            var mainMenuModel = new System.Lazy<MainMenuModel>(() => new MainMenuModel(container));
            container.RegisterType<IMainMenuModel>(() => mainMenuModel.Value);
            container.RegisterType<IMainMenuViewModel>(() => new MainMenuViewModel(container));
            container.RegisterType<IAppSettingsViewModel>(() => new AppSettingsViewModel(container));
            container.RegisterType<IChangeThemeViewModel>(() => new ChangeThemeViewModel(container));
            container.RegisterType<MainMenu.Settings.IChangeCountryViewModel>(() => new MainMenu.Settings.ChangeCountryViewModel(container));
            container.RegisterType<IMainSettingsViewModel>(() => new MainSettingsViewModel(container));
            container.RegisterType<ILegalInfoViewModel>(() => new LegalInfoViewModel(container));
            container.RegisterType<IDeleteAccountViewModel>(() => new DeleteAccountViewModel(container.Resolve<IRalmetraDialogService>(), container.Resolve<ISettingsReader>()));
            container.RegisterType<Page>(() => new PasswordActionDialogView(new PasswordActionDialogViewModel()), Constants.Views.PasswordActionDialogView);
            container.RegisterType<IPasswordActionDialogModel>(() => new WrongPasswordDialogModel(container));
            SingleEventHandler.Register<Mobile.Db.Events.AccountSettingsEvents.ThemeModeChanged>(() => new ThemeModeChangedHandler());
            container.RegisterType<IAppLegalInfoViewModel>(() => new AppLegalInfoViewModel(container));
            container.RegisterType<Page>(() => new AppLegalInfoView(container.Resolve<IAppLegalInfoViewModel>()), Constants.Views.AppLegalInfoView);
            container.RegisterType<Page>(() => new MainSettingsView(new MainSettingsViewModel(container)), Constants.Views.MainSettingsView);
            container.RegisterType<Page>(() => new Dialogs.RateApp.RateAppDialogView(new Dialogs.RateApp.RateAppDialogViewModel()), Constants.Views.RateAppDialogView);
            container.RegisterType<Page>(() => new InputCollectionDialogView(new InputCollectionDialogViewModel()), Constants.Views.InputCollectionDialogView);
            container.RegisterType<Page>(() => new Dialogs.ReportError.ReportErrorDialogView(new Dialogs.ReportError.ReportErrorDialogViewModel()), Constants.Views.ReportErrorDialogView);
            container.RegisterType<MainMenu.RecommendToFriends.IRecommendToFriendsViewModel>(() => new MainMenu.RecommendToFriends.RecommendToFriendsViewModel(container));
            container.RegisterType<Page>(() => new MainMenu.RecommendToFriends.RecommendToFriendsView(container.Resolve<MainMenu.RecommendToFriends.IRecommendToFriendsViewModel>()), Constants.Views.RecommendToFriendsView);
            container.RegisterType<View>(() => new MainMenuView(container.Resolve<IMainMenuViewModel>()), Constants.Views.MainMenuView);
            var audioFileNotifications = new System.Lazy<Core.AudioPlayer.Services.Player.AudioFileNotificationService>(() => new Core.AudioPlayer.Services.Player.AudioFileNotificationService());
            container.RegisterType<Core.AudioPlayer.Services.Player.IAudioFileNotificationService>(() => audioFileNotifications.Value);
            container.RegisterType<Core.AudioPlayer.Services.Player.IAudioFileNotificationController>(() => audioFileNotifications.Value);
            container.RegisterType<Core.AudioPlayer.Services.IAudioDecoderService>(() => new Mobile.Shared.AudioDecoderService());
            var audioPlayer = new System.Lazy<Core.AudioPlayer.Services.Player.AudioPlayerService>(() => new Core.AudioPlayer.Services.Player.AudioPlayerService(container.Resolve<Core.AudioPlayer.Services.Player.IAudioLibrary>(), container.Resolve<Core.AudioPlayer.Services.Player.IAudioFileNotificationService>(), container.Resolve<Core.Utils.Client.IScheduleProvider>(), container.Resolve<Core.AudioPlayer.Services.ILogService>()));
            container.RegisterType<Core.AudioPlayer.Services.Player.IAudioPlayerService>(() => audioPlayer.Value);
            var sleepMode = new System.Lazy<Player.SleepModeService>(() => new Player.SleepModeService(container));
            container.RegisterType<Player.ISleepModeService>(() => sleepMode.Value);
            container.RegisterType<Player.ISleepModeStateModel>(() => new Player.SleepModeStateModel(container));
            container.RegisterType<Player.Toc.IAudioBookmarksViewModel>(() => new Player.Toc.AudioBookmarksViewModel(container));
            container.RegisterType<Player.IPlayerViewModel>(() => new Player.PlayerViewModel(container));
            container.RegisterType<Page>(() => new Player.PlayerView(container.Resolve<Player.IPlayerViewModel>()), Constants.Views.PlayerView);
            container.RegisterType<Player.ISwitchToReaderService>(() => new Player.SwitchToReaderService(container.Resolve<Mobile.Db.DataAccess.IRealmFactory>()));
            container.RegisterType<Epub.ProcessedContent.IChapterProcessor>(() => new Epub.ProcessedContent.ChapterProcessor(Viewer.ViewerConsts.ChunkTextLengthLimit));
            container.RegisterType<Viewer.IContentLoader>(() => new Viewer.ContentLoader(container.Resolve<Epub.ProcessedContent.IChapterProcessor>()));
            container.RegisterType<Viewer.IImportEpubService>(() => new Viewer.ImportEpubService(container.Resolve<Mobile.Db.DataAccess.IRealmFactory>(),
                container.Resolve<Mobile.Db.Publications.IPublicationFileService>(), container.Resolve<Mobile.Db.Publications.IPublicationFactory>(),
                container.Resolve<Mobile.Sync.IExtendedStorageManager>(), container.Resolve<Publication.ICoverService>()));
            container.RegisterType<Viewer.Toc.IBookmarkListViewModel, Viewer.Toc.BookmarkListViewModel>();
            container.RegisterType<Viewer.Toc.IQuoteListViewModel, Viewer.Toc.QuoteListViewModel>();
            var syncErrorHandler = new System.Lazy<Sync.SyncErrorHandler>(() => new Sync.SyncErrorHandler(container));
            container.RegisterType<IHandleEvent>(() => syncErrorHandler.Value, nameof(Sync.SyncErrorHandler));
            container.RegisterType<Mobile.Sync.Publications.Audio.IAudioWebClient>(() => new Mobile.Sync.Publications.Audio.AudioWebClient(container));
            container.RegisterType<Player.IAudioContentService>(() => new Player.AudioContentService(container));
            container.RegisterType<Publication.IPublicationPositionService>(() => new Publication.PublicationPositionService(container.Resolve<Player.IAudioContentService>(), container.Resolve<Mobile.Db.DataAccess.IRealmFactory>()));
            container.RegisterType<Player.Toc.IAudioChapterListModel>(() => new Player.Toc.AudioChapterListModel(container));
            container.RegisterType<Player.Toc.IAudioUpdateViewModel>(() => new Player.Toc.AudioUpdateViewModel(container));
            container.RegisterType<Player.Toc.IPlayerTocViewModel>(() => new Player.Toc.PlayerTocViewModel(container));
            container.RegisterType<Player.IPlaybackCoverLoader>(() => new Player.PlaybackCoverLoader(container));
            container.RegisterType<Player.IPlaybackSearchService>(() => new Player.PlaybackSearchService(container.Resolve<Mobile.Db.DataAccess.IRealmFactory>(), container.Resolve<Mobile.Domain.Publications.IPublicationAvailabilityService>()));
            var autoDownload = new System.Lazy<Player.AudioAutoDownloadService>(() => new Player.AudioAutoDownloadService(container));
            container.RegisterType<Player.IAudioAutoDownloadService>(() => autoDownload.Value);
            container.RegisterType<Player.Settings.IPlayerSettingsViewModel>(() => new Player.Settings.PlayerSettingsViewModel(container));
            container.RegisterType<IHandleEvent>(() => AccountsMergedHandler.Instance, nameof(AccountsMergedHandler));
            container.RegisterType<Browser.IBrowserActionViewModel>(() => new Browser.BrowserActionViewModel(container));
            container.RegisterType(() => new MainMenu.Subscription.SubscriptionViewModel(container));
            container.RegisterType<PriceList.IPriceListViewModel>(() => new PriceList.PriceListViewModel(container));
            container.RegisterType<Catalogue.ICatalogueViewModel>(() => new Catalogue.CatalogueViewModel(container));
            container.RegisterType<IOperatorLoginViewModel>(() => new OperatorLoginViewModel(container));
            container.RegisterType<TextFragment.ITextFragmentService>(() => TextFragment.TextFragmentService.Create(container));
            var viewerFonts = new System.Lazy<Viewer.Font.ViewerFontRepository>(() =>
            {
                var repository = new Viewer.Font.ViewerFontRepository(container);
                repository.Init();
                return repository;
            });
            container.RegisterType<Viewer.Font.IViewerFontRepository>(() => viewerFonts.Value);
            var viewerFontSettings = new System.Lazy<Viewer.Font.ViewerFontSettings>(() => new Viewer.Font.ViewerFontSettings(container));
            container.RegisterType<Viewer.Font.IViewerFontSettings>(() => viewerFontSettings.Value);
            container.RegisterType<Viewer.IViewerBookPositionHistory>(() => new Viewer.ViewerBookPositionHistory(container.Resolve<Core.Utils.Client.Log.ILogService>()));
            container.RegisterType<Viewer.IViewerViewModel>(() => new Viewer.ViewerViewModel(container));
            container.RegisterType<Viewer.Font.IViewerFontPreviewGenerator>(() => new Viewer.Font.ViewerFontPreviewGenerator(container));
            var viewerState = new Viewer.ViewerStateService();
            viewerState.Init();
            container.RegisterConstant<Viewer.IViewerStateService>(viewerState);
            container.RegisterType<Viewer.IViewerAudioIconService>(() => new Viewer.ViewerAudioIconService(container.Resolve<Mobile.Db.DataAccess.IRealmFactory>()));
            container.RegisterType<Viewer.IViewerBookProgressTracker, Viewer.ViewerBookProgressTracker>();
            container.RegisterType<Viewer.IViewerReadingSessionManager, Viewer.ViewerReadingSessionManager>();
            container.RegisterType<ReaderSettings.ReaderSettingsViewModel>(() => new ReaderSettings.ReaderSettingsViewModel(container));
            container.RegisterType<ReaderSettings.IReaderSettingsViewModel>(() => container.Resolve<ReaderSettings.ReaderSettingsViewModel>());
            container.RegisterType<Publication.ExternalEpub.IOpenEpubEventsHandler>(() => Publication.ExternalEpub.OpenEpubEventsHandler.Instance);
            container.RegisterType<IHandleEvent>(() =>
            {
                Publication.ExternalEpub.OpenEpubEventsHandler.Instance.Init();
                return Publication.ExternalEpub.OpenEpubEventsHandler.Instance;
            }, nameof(Publication.ExternalEpub.OpenEpubEventsHandler));
            container.RegisterType(() => new Dashboard.DashboardTabViewModel(container));
            var pushProperties = new System.Lazy<PushProperties>(() => new PushProperties(container, Settings.Instance));
            container.RegisterType<IPushProperties>(() => pushProperties.Value);
            container.RegisterType<Push.IPushMessageValidator>(() => new Push.PushMessageValidator(container.Resolve<IPushProperties>()));
            var syncResolverHandler = new System.Lazy<SyncResolverHandler>(() => new SyncResolverHandler(container));
            container.RegisterType<IHandleEvent>(() => syncResolverHandler.Value, nameof(SyncResolverHandler));
            SingleEventHandler.Register<Mobile.Common.Events.DomainEvents.UserLoggedOut>(() => new UserLoggedOutHandler(IoCContainer.Instance));
            SingleEventHandler.Register<Mobile.Db.Events.AppConfigEvents.UserNameStored>(() => new UserNameStoredHandler());
            SingleEventHandler.Register<Mobile.Common.Requests.AppRequests.RestartUiRequest>(() => new UiRestartHandler());
            container.RegisterType<IOpenWorkflow>(() => new Publication.PublicationOpenWorkflow(container));
            container.RegisterType<IPublicationOpenHandler>(() => new PublicationOpenHandler(container));
            container.RegisterType<IRevertActionHandler>(() => RevertActionHandler.Instance);
            container.RegisterType<ISampleOpenHandler>(() => new SampleOpenHandler(container.Resolve<Core.Utils.Client.Log.ILogService>(), container.Resolve<IOpenWorkflow>(), container.Resolve<Mobile.Sync.Download.Sample.ISampleDownloadService>()));
            var fileMigrationHandler = new System.Lazy<Handlers.Migration.FileMigrationHandler>(() => new Handlers.Migration.FileMigrationHandler(container));
            container.RegisterType<Handlers.Migration.IFileMigrationHandler>(() => fileMigrationHandler.Value);
            container.RegisterType<Kindle.Db.DataAccess.IAppConfigProvider>(() => new Kindle.AppConfigProvider(container.Resolve<ISettingsReader>(), container.Resolve<Mobile.Common.IPlatformInfo>()));
            container.RegisterType<Kindle.Sync.Connection.IKindleConnectionSettings>(() => new Kindle.Sync.Connection.KindleConnectionSettings(container.Resolve<IConnectionSettings>()));
            container.RegisterType<Mobile.Platform.IRalmetraNavigationService>(() => new Mobile.Platform.RalmetraNavigationService());
            container.RegisterType<Shelf.Kindle.ConnectKindle.IConnectKindleViewModel>(() => new Shelf.Kindle.ConnectKindle.ConnectKindleViewModel(container));
            container.RegisterType<Shelf.Kindle.PickDirectory.IPickDirectoryViewModel>(() => new Shelf.Kindle.PickDirectory.PickDirectoryViewModel(container));
            container.RegisterType<Shelf.Kindle.SerialNumber.ISerialNumberViewModel>(() => new Shelf.Kindle.SerialNumber.SerialNumberViewModel(container));
            container.RegisterType<Shelf.Kindle.Activation.IDeviceActivationViewModel>(() => new Shelf.Kindle.Activation.DeviceActivationViewModel(container));
            container.RegisterType<Shelf.Kindle.DeviceRecycle.IDeviceRecycleViewModel>(() => new Shelf.Kindle.DeviceRecycle.DeviceRecycleViewModel(container));
            container.RegisterType<Shelf.Kindle.CheckConnection.ICheckConnectionViewModel>(() => new Shelf.Kindle.CheckConnection.CheckConnectionViewModel(container));
            container.RegisterType<Shelf.Kindle.AddKindleDevice.IAddKindleDeviceViewModel>(() => new Shelf.Kindle.AddKindleDevice.AddKindleDeviceViewModel());
            container.RegisterType<Shelf.Kindle.IConfigureKindleViewModel>(() => new Shelf.Kindle.ConfigureKindleViewModel(container));
            container.RegisterType<Page>(() => new Shelf.Kindle.ConfigureKindleView(container.Resolve<Shelf.Kindle.IConfigureKindleViewModel>()), Constants.Views.ConfigureKindleView);
            container.RegisterType<Page>(() => new Shelf.KindleInformation.KindleShelfInformationView(new Shelf.KindleInformation.KindleShelfInformationViewModel()), Constants.Views.KindleShelfInformationView);
            container.RegisterType<Shelf.KindleFilters.IKindleFilterChipModel, Shelf.KindleFilters.KindleFilterChipModel>();
            container.RegisterType<Shelf.KindleFilters.IKindleShelfFilterModel, Shelf.KindleFilters.KindleShelfFilterModel>();
            var kindleChipModelFactory = new System.Lazy<Shelf.KindleFilters.KindleFiltersChipModelFactory>(() => new Shelf.KindleFilters.KindleFiltersChipModelFactory());
            container.RegisterType<Shelf.KindleFilters.IKindleFiltersChipModelFactory>(() => kindleChipModelFactory.Value);
            container.RegisterType<View>(() => new Dashboard.DashboardTabView { BindingContext = container.Resolve<Dashboard.DashboardTabViewModel>() }, Constants.Views.DashboardView);
            container.RegisterType<View>(() => new Catalogue.CatalogueView((Catalogue.CatalogueViewModel)container.Resolve<Catalogue.ICatalogueViewModel>()), Constants.Views.CatalogueView);
            container.RegisterType<View>(() => new Search.SearchTabView(container.Resolve<Search.ISearchTabViewModel>()), Constants.Views.SearchView);
            container.RegisterType<Page>(() => new PriceList.PriceListView(container.Resolve<PriceList.IPriceListViewModel>()), Constants.Views.PriceListView);
            container.RegisterType<Page>(() => new Store.MainStoreView(container.Resolve<Store.IMainStoreViewModel>()), Constants.Views.MainStoreView);
            container.RegisterType<Page>(() => new Browser.BrowserView(container.Resolve<MainMenu.Subscription.SubscriptionViewModel>()), Constants.Views.SubscriptionView);
            container.RegisterType<Page>(() => new Browser.BrowserView(container.Resolve<Browser.IBrowserActionViewModel>()), Constants.Views.BrowserViewBottom);
            container.RegisterType<Page>(() => new OperatorLoginView(container.Resolve<IOperatorLoginViewModel>()), Constants.Views.OperatorLoginView);
            container.RegisterType<View>(() => new BookshelfTabView(() => container.Resolve<IBookshelfTabViewModel>()), Constants.Views.BookshelfView);
            // The main screen's tab views, in MainScreenTab order.
            container.RegisterType<Page>(() => new MainView(container.Resolve<MainViewModel>(), new[]
            {
                Constants.Views.DashboardView, Constants.Views.CatalogueView, Constants.Views.BookshelfView, Constants.Views.SearchView, Constants.Views.MainMenuView,
            }.Select(view => container.Resolve<View>(view))), Constants.Views.MainView);
            container.RegisterType<Mobile.Sync.Connection.IConnectionLoginHandler>(() => new Mobile.Sync.Connection.ConnectionLoginHandler(container));
            container.RegisterType<INetworkDownloadPermissionHandler>(() => NetworkDownloadPermissionHandler.Create(container));
            container.RegisterType<Shelf.Kindle.Publication.IKindlePublicationModelFactory>(() => new Shelf.Kindle.Publication.KindlePublicationModelFactory());
            container.RegisterType<Shelf.Kindle.IKindleBookshelfChipsViewModel>(() => new Shelf.Kindle.KindleBookshelfChipsViewModel(container));
            container.RegisterType<Shelf.Kindle.IKindleEmptyBookshelfViewModel>(() => new Shelf.Kindle.KindleEmptyBookshelfViewModel(container));
            container.RegisterType<Shelf.Kindle.IKindleBookshelfViewModel>(() => new Shelf.Kindle.KindleBookshelfViewModel(container));
            SingleEventHandler.Register<Events.RuntimeEvents.SystemThemeChanged>(() => new SystemThemeChangedHandler());
            container.RegisterType<Dialogs.MessageViewModel>(() => new Dialogs.MessageViewModel());
            container.RegisterType<Page>(() => new Dialogs.DialogView { BindingContext = container.Resolve<Dialogs.MessageViewModel>() }, Constants.Views.DialogView);
            container.RegisterType<PublicationOptionsViewModel>(() => new PublicationOptionsViewModel(container));
            container.RegisterType<Core.AudioPlayer.Services.ILogService>(() => (Core.AudioPlayer.Services.ILogService)container.Resolve<Log.ISentryLogService>());
            var viewerFontCache = new System.Lazy<Viewer.Font.ViewerFontCache>(() => new Viewer.Font.ViewerFontCache(container));
            container.RegisterType<Viewer.Font.IViewerFontCache>(() => viewerFontCache.Value);
            container.RegisterType<IReferralUrlManager>(() => new ReferralUrlManager(container));
            container.RegisterType<Viewer.Font.TTF.ITtfMetaReader>(() => new Viewer.Font.TTF.TtfMetaReader());
            // The read-or-listen choice of a synchrobook; a title not on the device is bought first.
            container.RegisterType<IBuyHandler>(() => new BuyHandler(container));
            container.RegisterType<Mobile.Sync.AddToShelf.IAddToShelfHandler, Mobile.Sync.AddToShelf.AddToShelfHandler>();
            container.RegisterType<Shelf.Publication.PresentationMode.IChoosePresentationModeViewModel>(() => new Shelf.Publication.PresentationMode.ChoosePresentationModeViewModel(container));
            container.RegisterType<Page>(() => new Shelf.Publication.PresentationMode.ChoosePresentationModePage(
                container.Resolve<Shelf.Publication.PresentationMode.IChoosePresentationModeViewModel>(), () => container.Resolve<Mobile.UI.IAppOrientationService>().CurrentOrientation),
                Constants.Views.ChoosePresentationModeView);
        }
    }
}
