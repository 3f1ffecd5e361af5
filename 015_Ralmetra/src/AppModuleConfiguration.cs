using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Password;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.MainMenu;
using Ralmetra.MainMenu.LegalInfo;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Db.Settings;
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
            var mainMenuModel = new System.Lazy<MainMenuModel>(() => new MainMenuModel(container));
            container.RegisterType<IMainMenuModel>(() => mainMenuModel.Value);
            container.RegisterType<IMainMenuViewModel>(() => new MainMenuViewModel(container));
            container.RegisterType<IAppSettingsViewModel>(() => new AppSettingsViewModel(container));
            container.RegisterType<IChangeThemeViewModel>(() => new ChangeThemeViewModel(container));
            container.RegisterType<IChangeCountryViewModel>(() => new ChangeCountryViewModel(container));
            container.RegisterType<IMainSettingsViewModel>(() => new MainSettingsViewModel(container));
            container.RegisterType<ILegalInfoViewModel>(() => new LegalInfoViewModel(container));
            container.RegisterType<IDeleteAccountViewModel>(() => new DeleteAccountViewModel(container.Resolve<IRalmetraDialogService>(), container.Resolve<ISettingsReader>()));
            container.RegisterType<Page>(() => new PasswordActionDialogView(new PasswordActionDialogViewModel()), Constants.Views.PasswordActionDialogView);
            SingleEventHandler.Register<Mobile.Db.Events.AccountSettingsEvents.ThemeModeChanged>(() => new ThemeModeChangedHandler());
        }
    }
}
