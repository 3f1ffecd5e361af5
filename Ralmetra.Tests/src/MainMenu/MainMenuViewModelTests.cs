/*
 * Unit tests for MainMenuViewModel that build it from a DryIoc container filled with strict Moq
 * mocks. Setup makes fresh mocks before every test, registers each under its interface and
 * installs the container through IoCContainer.ConfigureContainer. CreateSut then stubs the model's
 * ViewState and builds the view model from that container. Because every mock is strict, any
 * member the view model calls must be set up first, or the call throws.
 */
using System.Reactive.Linq;
using Ralmetra.Browser;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Kindle;
using Ralmetra.MainMenu;
using Ralmetra.Navigation;
using Ralmetra.Sync;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.MainMenu;

[TestFixture]
public class MainMenuViewModelTests
{
    /// <summary>
    /// Passed to the view model's constructor and also installed as the global container in Setup.
    /// </summary>
    private IContainer _container;
    private Mock<IAppNavigationService> _navigationService;
    private Mock<IMainScreenTabsController> _tabsController;
    private Mock<IMainMenuModel> _mainMenuViewModel;
    private Mock<IKindleAvailabilityService> _kindleAvailabilityService;
    private Mock<IKindleDeviceDetector> _kindleDeviceDetector;
    private Mock<IOnBoardingService> _onBoardingService;
    private Mock<IRalmetraDialogService> _dialogService;
    private Mock<IRealmFactory> _realmFactory;

    [SetUp]
    public void Setup()
    {
        ImmediateScheduleProvider.Instance.Init();
        _navigationService = new Mock<IAppNavigationService>(MockBehavior.Strict);
        _tabsController = new Mock<IMainScreenTabsController>(MockBehavior.Strict);
        _mainMenuViewModel = new Mock<IMainMenuModel>(MockBehavior.Strict);
        _kindleAvailabilityService = new Mock<IKindleAvailabilityService>(MockBehavior.Strict);
        _kindleDeviceDetector = new Mock<IKindleDeviceDetector>(MockBehavior.Strict);
        _onBoardingService = new Mock<IOnBoardingService>(MockBehavior.Strict);
        _dialogService = new Mock<IRalmetraDialogService>(MockBehavior.Strict);
        _realmFactory = new Mock<IRealmFactory>(MockBehavior.Strict);

        // Each registration is a factory that returns the current test's mock, so the services
        // that get resolved are the same objects the test sets up and verifies.
        _container = new DryIocAdapter();
        _container.RegisterType<IAppNavigationService>(() => _navigationService.Object);
        _container.RegisterType<IMainScreenTabsController>(() => _tabsController.Object);
        _container.RegisterType<IMainMenuModel>(() => _mainMenuViewModel.Object);
        _container.RegisterType<IKindleAvailabilityService>(() => _kindleAvailabilityService.Object);
        _container.RegisterType<IKindleDeviceDetector>(() => _kindleDeviceDetector.Object);
        _container.RegisterType<IRalmetraDialogService>(() => _dialogService.Object);
        _container.RegisterType<IOnBoardingService>(() => _onBoardingService.Object);
        _container.RegisterType<IRealmFactory>(() => _realmFactory.Object);
        IoCContainer.ConfigureContainer(_container);
    }

    private MainMenuViewModel CreateSut()
    {
        // ViewState is stubbed here for every test, because a strict mock throws on any read of it
        // that has no setup.
        _mainMenuViewModel
            .Setup(model => model.ViewState)
            .Returns(MainMenuViewState.Default("1.0.0", false));
        
        return new MainMenuViewModel(_container);
    }

    [Test]
    public void OnBackButtonPressed_DelegatesToMainScreeTabsController_Invoked()
    {
        // GoBack needs a setup because the strict mock would otherwise throw, and false is what
        // the view model gets back. Verify with no Times argument passes if GoBack ran at least
        // once.
        _tabsController.Setup(x => x.GoBack()).Returns(false);
        CreateSut().OnBackButtonPressed();
        _tabsController.Verify(x => x.GoBack());
    }
}
