using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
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
        }
    }
}
