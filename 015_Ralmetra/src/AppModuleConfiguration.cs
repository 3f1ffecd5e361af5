using Ralmetra.ChooseCountry;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.SignIn;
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
        }
    }
}
