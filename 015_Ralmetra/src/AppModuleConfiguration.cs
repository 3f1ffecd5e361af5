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
            var searchService = new System.Lazy<Search.SearchService>(() => new Search.SearchService(container));
            container.RegisterType<Search.ISearchClientFactory>(() => new Search.SearchClientFactory(container.Resolve<Mobile.Db.Settings.ISettingsReader>()));
            container.RegisterType<Search.ISearchService>(() => searchService.Value);
            container.RegisterType<Search.ISearchViewModel>(() => new Search.SearchViewModel(container));
            container.RegisterType<Search.ISearchDetailsViewModel>(() => new Search.SearchDetailsViewModel(container));
            container.RegisterType<Search.ISearchTabViewModel>(() => new Search.SearchTabViewModel(container));
            container.RegisterType<Store.ITrialValidator>(() => new Store.TrialValidator(container));
            container.RegisterType<Store.IStoreViewModel>(() => new Store.StoreViewModel(container));
            container.RegisterType<Store.IMainStoreViewModel>(() => new Store.MainStoreViewModel(container));
        }
    }
}
