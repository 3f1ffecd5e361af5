using Ralmetra.Handlers;
using Ralmetra.Kindle.Sync;
using Ralmetra.Main;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Common.Properties;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Navigation;
using Ralmetra.Properties;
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
            container.RegisterType<Epub.ProcessedContent.IChapterProcessor>(() => new Epub.ProcessedContent.ChapterProcessor(Viewer.ViewerConsts.ChunkTextLengthLimit));
            container.RegisterType<Viewer.IContentLoader>(() => new Viewer.ContentLoader(container.Resolve<Epub.ProcessedContent.IChapterProcessor>()));
            container.RegisterType<Viewer.IImportEpubService>(() => new Viewer.ImportEpubService(container.Resolve<Mobile.Db.DataAccess.IRealmFactory>(),
                container.Resolve<Mobile.Db.Publications.IPublicationFileService>(), container.Resolve<Mobile.Db.Publications.IPublicationFactory>(),
                container.Resolve<Mobile.Sync.IExtendedStorageManager>(), container.Resolve<Publication.ICoverService>()));
        }
    }
}
