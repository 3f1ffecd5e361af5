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
        }
    }
}
