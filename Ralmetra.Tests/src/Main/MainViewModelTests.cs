/*
 * Builds MainViewModel instances against strict mocks of the tab service and tab controller
 * registered in a DryIoc container. The view model receives that container. CreateSut sets up only
 * the service's two stream getters before constructing it.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Moq;
using NUnit.Framework;
using Prism.Navigation;

namespace Ralmetra.Tests.Main
{
    [TestFixture]
    public class MainViewModelTests
    {
        private Mock<IMainScreenTabsService> _mainScreenTabsService;
        private Mock<IMainScreenTabsController> _mainScreenTabsController;
        private IContainer _container;

        [SetUp]
        public void Setup()
        {
            ImmediateScheduleProvider.Instance.Init();

            _mainScreenTabsService = new(MockBehavior.Strict);
            _mainScreenTabsController = new(MockBehavior.Strict);
            _container = new DryIocAdapter();
            _container.RegisterType(() => _mainScreenTabsService.Object);
            _container.RegisterType(() => _mainScreenTabsController.Object);
        }

        private MainViewModel CreateSut()
        {
            // Observable.Empty completes at once without emitting, so this default gives the view
            // model no tab requests and no back navigations.
            return CreateSut(Observable.Empty<TabNavigationRequest>(), Observable.Empty<MainScreenTab>());
        }

        private MainViewModel CreateSut(
            IObservable<TabNavigationRequest> tabRequestsStream,
            IObservable<MainScreenTab> tabBackNavigationStream)
        {
            // These getters are the only setups made. Any other member of the strict service or
            // controller mocks that construction touches throws.
            _mainScreenTabsService.SetupGet(s => s.TabRequestsStream).Returns(tabRequestsStream);
            _mainScreenTabsService.SetupGet(s => s.TabBackNavigationStream).Returns(tabBackNavigationStream);

            return new MainViewModel(_container);
        }
    }

}
