using System;
using System.Linq;
using Ralmetra.Constants;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Prism;
using Prism.Ioc;

namespace Ralmetra
{
    /// <summary>
    /// The MAUI application. The platform head builds it with its initializer, which fills the
    /// container with the platform's services; the app's own services and pages are registered by
    /// AppModuleConfiguration through ContainerIniter. Its one window is made here and handed to
    /// the platform by CreateWindow.
    /// </summary>
    public partial class App : Application, IAppWindowManager
    {
        public const string MainWindowName = "RalmetraMainWindow";

        private readonly Window _mainWindow = new RalmetraWindow(MainWindowName);

        public App(IPlatformInitializer platformInitializer)
        {
            platformInitializer.RegisterTypes(new ContainerRegistry());
            InitializeComponent();
            IoCContainer.Instance.RegisterConstant<IAppWindowManager>(this);
        }

        /// <summary>
        /// Shows the welcome screen as the only page of the window: it runs the app's start and
        /// leads to sign-in, or to the main screen when a user is stored. A first start on a device
        /// whose language names no country shows the country choice first, which leads there.
        /// </summary>
        public void NavigateToInitialPage()
        {
            var shouldChooseCountry = IoCContainer.Instance.Resolve<ICountryService>()
                .ShouldChooseCountry(IoCContainer.Instance.Resolve<IDatabasePathProvider>());
            IoCContainer.Instance.Resolve<IAppNavigationService>()
                .ResetNavigationStack(shouldChooseCountry ? Constants.Views.ChooseCountryView : Constants.Views.WelcomeView).Subscribe();
        }

        /// <summary>
        /// The application's first window; before the platform has created it, the one
        /// CreateWindow will give.
        /// </summary>
        public Window GetWindow(Application application) => application?.Windows.FirstOrDefault() ?? _mainWindow;

        protected override Window CreateWindow(IActivationState activationState) => _mainWindow;

        /// <summary>
        /// Prism's registry handed to the platform initializer; its registrations go straight to
        /// IoCContainer.Instance.
        /// </summary>
        private sealed class ContainerRegistry : IContainerRegistry
        {
        }
    }
}
