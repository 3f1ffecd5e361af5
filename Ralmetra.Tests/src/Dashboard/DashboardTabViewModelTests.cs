/*
 * Checks that DashboardTabViewModel hands a back-button press on to the main screen tabs
 * controller. Before each test, Setup makes a fresh loose mock for every dependency, registers
 * each one in a DryIoc-backed container and installs that container as the global IoCContainer.
 * The test then builds the view model from IoCContainer.Instance and verifies the call on the
 * mock.
 */
using System.Reactive.Linq;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Dashboard;
using Ralmetra.Dialogs;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Dashboard
{
    [TestFixture]
    public class DashboardTabViewModelTests
    {
        private IContainer _container;
        /// <summary>
        /// Kept as mocks rather than only as objects so tests can add setups and verify calls after
        /// the view model has resolved them.
        /// </summary>
        private Mock<IDashboardViewModel> _dashboardViewModel;
        private Mock<IMainScreenTabsController> _tabsController;
        private Mock<IKindleAvailabilityService> _kindleAvailabilityService;
        private Mock<IKindleDeviceDetector> _kindleDeviceDetector;
        private Mock<IRalmetraDialogService> _dialogService;
        private Mock<IOnBoardingService> _onBoardingService;
        private Mock<IRealmFactory> _realmFactory;
        private Mock<IAppNavigationService> _navigationService;


        [SetUp]
        public void Setup()
        {
            Core.Utils.Client.ImmediateScheduleProvider.Instance.Init(true);

            // Loose mocks return default values for calls with no setup instead of throwing, so a
            // test only needs to set up the members it cares about.
            _dashboardViewModel = new Mock<IDashboardViewModel>(MockBehavior.Loose);
            _tabsController = new Mock<IMainScreenTabsController>(MockBehavior.Loose);
            _kindleAvailabilityService = new Mock<IKindleAvailabilityService>(MockBehavior.Loose);
            _kindleDeviceDetector = new Mock<IKindleDeviceDetector>(MockBehavior.Loose);
            _dialogService = new Mock<IRalmetraDialogService>(MockBehavior.Loose);
            _onBoardingService = new Mock<IOnBoardingService>(MockBehavior.Loose);
            _realmFactory = new Mock<IRealmFactory>(MockBehavior.Loose);
            _navigationService = new Mock<IAppNavigationService>(MockBehavior.Loose);

            _container = new DryIocAdapter();
            // Each factory returns the mock's single object, so whatever the view model resolves
            // is the same instance the test later verifies.
            _container.RegisterType(() => _dashboardViewModel.Object);
            _container.RegisterType(() => _tabsController.Object);
            _container.RegisterType(() => _kindleAvailabilityService.Object);
            _container.RegisterType(() => _kindleDeviceDetector.Object);
            _container.RegisterType(() => _dialogService.Object);
            _container.RegisterType(() => _onBoardingService.Object);
            _container.RegisterType(() => _realmFactory.Object);
            _container.RegisterType(() => _navigationService.Object);

            // Must come after the registrations, because the view model is built from
            // IoCContainer.Instance.
            IoCContainer.ConfigureContainer(_container);
        }

        /// <summary>
        /// GoBack is set up to return false, and the test only checks that it was called, not how
        /// its result is used.
        /// </summary>
        [Test]
        public void OnBackButtonPressed_DelegatesToMainScreenTabsController_Invoked()
        {
            // Arrange
            _tabsController.Setup(x => x.GoBack()).Returns(false);

            var viewModel = new DashboardTabViewModel(IoCContainer.Instance);

            // Act
            viewModel.OnBackButtonPressed();

            // Assert
            _tabsController.Verify(x => x.GoBack());
        }
    }
}
