/*
 * Tests that MainStoreViewModel reacts to store events published through the static StoreEvents
 * channels. SubscriptionStarted should lead to one navigation back, and OpenRegulationsRequest
 * should set AreRegulationsShown. SetUp builds fresh mocks and a DryIoc-backed container for each
 * test, and the view model resolves its dependencies from that container.
 */
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Store;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Navigation;
using Ralmetra.Store;
using Moq;
using NUnit.Framework;
using Optional;
using System.Reactive;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Store
{
    [TestFixture]
    public class MainStoreViewModelTests
    {
        /// <summary>
        /// The schedule provider is one shared instance, so SetUp initialises it again before every
        /// test.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        private Mock<IAppNavigationService> _navigationService = null!;
        private Mock<IStoreService> _storeService = null!;
        private Mock<IMainScreenTabsController> _mainScreenTabsController = null!;
        private Mock<IStoreViewModel> _storeViewModel = null!;
        private Mock<IBrowserActionViewModel> _browserActionViewModel = null!;
        private IContainer _container = null!;

        [SetUp]
        public void SetUp()
        {
            _schedule.Init(isEnabled: true);
            _navigationService = new Mock<IAppNavigationService>();
            _storeViewModel = new Mock<IStoreViewModel>();
            _browserActionViewModel = new Mock<IBrowserActionViewModel>();
            // A new container per test keeps registrations and mock call counts from leaking
            // between tests.
            _container = new DryIocAdapter();
            // Registering the mock objects as constants lets the view model receive these exact
            // instances, so the tests can stub and verify them.
            _container.RegisterConstant(_navigationService.Object);
            _container.RegisterConstant(_storeViewModel.Object);
            _container.RegisterConstant(_browserActionViewModel.Object);
        }

        [Test]
        public void SubscriptionStartedEvent_ShouldCall_GoBackAsyncFromNavigationService()
        {
            // GoBack is stubbed to emit one successful Option value for any flag.
            _navigationService.Setup(x => x.GoBack(It.IsAny<bool>()))
                .Returns(Observable.Return(Unit.Default.Some<Unit, Exception>()));
            // The event is published while the view model is alive, and the check runs after
            // disposal.
            using (new MainStoreViewModel(_container))
            {
                StoreEvents.SubscriptionStarted.Publish();
            }

            // Times.Once means one SubscriptionStarted event must give exactly one GoBack, not one
            // per subscriber.
            _navigationService.Verify(x => x.GoBack(It.IsAny<bool>()), Times.Once);
        }

        [Test]
        public void OpenRegulationsRequestEvent_ShouldSet_AreRegulationsShown()
        {
            using var viewModel = new MainStoreViewModel(_container);
            // Checks the starting value first, so the later true can only come from the published
            // event.
            Assert.IsFalse(viewModel.AreRegulationsShown);

            // The assertion follows at once, so the handler is expected to have run by the time
            // Publish returns.
            StoreEvents.OpenRegulationsRequest.Publish();

            Assert.IsTrue(viewModel.AreRegulationsShown);
        }
    }
}
