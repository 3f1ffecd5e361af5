/*
 * Unit tests for SearchTabViewModel cover two behaviours: back-button handling, and forwarding of
 * the global page-up and page-down key events from MainViewEvents to the search-specific EventsHub
 * stream. For back presses, the view model either clears its details-view flag or hands the action
 * to the main-screen tabs controller. Each test configures the mock fields, builds the view model
 * through CreateSut, and then checks mock calls, the ShowSearchDetailsView flag or a local flag
 * set by an EventsHub subscription. The page-key tests call OnBecomeActive, and sometimes
 * OnBecomeInactive, before publishing. TearDown disposes the Realm and its fake configuration
 * after each test.
 */
using Ralmetra.Dialogs;
using Ralmetra.Events.MainView;
using Ralmetra.Events.Search.SearchViewEvents;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Navigation;
using Ralmetra.Search;
using Ralmetra.Search.Items;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Realms;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

namespace Ralmetra.Tests.Search
{
    [TestFixture]
    public class SearchTabViewModelTests
    {
        private IContainer _container = null!;
        /// <summary>
        /// Mocks configured partly by CreateSut, with baseline setups, and partly by each test,
        /// with the setups it checks.
        /// </summary>
        private Mock<IUnlimitedInfo> _unlimitedInfo = null!;
        private Mock<IUserManager> _userManager = null!;
        private Mock<IMainScreenTabsController> _tabsController = null!;
        private Mock<IRealmFactory> _realmFactory = null!;
        private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository = null!;
        private Mock<ISearchViewModel> _searchViewModel = null!;
        private Mock<ISearchDetailsViewModel> _searchDetailsViewModel = null!;
        private Mock<IKindleAvailabilityService> _kindleAvailabilityService = null!;
        private Mock<IKindleDeviceDetector> _kindleDeviceDetector = null!;
        private Mock<IRalmetraDialogService> _dialogService = null!;
        private Mock<IOnBoardingService> _onBoardingService = null!;
        private Mock<IAppNavigationService> _navigationService = null!;
        /// <summary>
        /// Realm instance and fake configuration, both released in TearDown after every test.
        /// </summary>
        private Realm _realm = null!;
        private FakeRealmConfig _fakeRealmConfig = null!;

        [TearDown]
        public void TearDown()
        {
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        [Test]
        public void OnBackButtonPressed_DelegatesToMainScreenTabsController_ShowSearchDetailsViewIsNotSet()
        {
            // GoBack returns false here; the test only checks that the call is made, not how its
            // result is used.
            _tabsController.Setup(x => x.GoBack()).Returns(false);
            using var sut = CreateSut();
            // With the flag false there is no details view to close, so the back press is expected
            // to go to the tabs controller.
            sut.ShowSearchDetailsView = false;
            sut.OnBackButtonPressed();
            _tabsController.Verify(x => x.GoBack());
        }

        [Test]
        public void OnBackButtonPressed_ResetsShowSearchDetailsView_ShowSearchDetailsViewIsSet()
        {
            using var sut = CreateSut();
            sut.ShowSearchDetailsView = true;
            sut.OnBackButtonPressed();
            // Times.Never shows the back press was consumed by closing the details view rather
            // than passed on to the tabs controller.
            _tabsController.Verify(x => x.GoBack(), Times.Never);
            Assert.IsFalse(sut.ShowSearchDetailsView);
        }

        [Test]
        public void WhenPageDownKeyPressedOnActiveSearchView_PublishesSearchViewPageDownKeyPressedEvent()
        {
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(false);
            // An empty stream completes at once without any details request, so
            // ShowSearchDetailsView should stay false, which the second assertion checks.
            _searchViewModel.Setup(x => x.NavigateToSearchDetailsRequestStream).Returns(Observable.Empty<ISearchResultSeeMoreItem>());
            _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
            
            bool eventReceived = false;
            // Subscribing before the sut exists ensures a forwarded event is seen; at the end of
            // the method the using declarations dispose the sut first, then this subscription.
            using var subscription = EventsHub.EventsStream<PageDownKeyPressed>().Subscribe(_ => eventReceived = true);
            using var sut = CreateSut();
            // The view is activated before publishing; the inactive tests below show the event is
            // not forwarded after deactivation.
            sut.OnBecomeActive();
            MainViewEvents.PageDownKeyPressed.Publish();
            // Assert.Multiple reports every failing assertion in the block instead of stopping at
            // the first one.
            Assert.Multiple(() =>
            {
                Assert.IsTrue(eventReceived);
                Assert.IsFalse(sut.ShowSearchDetailsView);
            });
        }

        [Test]
        public void WhenPageDownKeyPressedOnActiveSearchViewAndIsShowingDialog_DoesNotPublishSearchViewPageDownKeyPressedEvent()
        {
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(false);
            _searchViewModel.Setup(x => x.NavigateToSearchDetailsRequestStream).Returns(Observable.Empty<ISearchResultSeeMoreItem>());
            // A showing dialog is expected to block forwarding even while the view is active.
            _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

            bool eventReceived = false;
            using var subscription = EventsHub.EventsStream<PageDownKeyPressed>().Subscribe(_ => eventReceived = true);
            using var sut = CreateSut();
            sut.OnBecomeActive();
            MainViewEvents.PageDownKeyPressed.Publish();
            Assert.Multiple(() =>
            {
                Assert.IsFalse(eventReceived);
                Assert.IsFalse(sut.ShowSearchDetailsView);
            });
        }

        [Test]
        public void WhenPageUpKeyPressedOnActiveSearchView_PublishesSearchViewPageUpKeyPressedEvent()
        {
            // Same arrangement as the page-down test, checking the page-up pair of events instead.
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(false);
            _searchViewModel.Setup(x => x.NavigateToSearchDetailsRequestStream).Returns(Observable.Empty<ISearchResultSeeMoreItem>());
            _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

            bool eventReceived = false;
            using var subscription = EventsHub.EventsStream<PageUpKeyPressed>().Subscribe(_ => eventReceived = true);
            using var sut = CreateSut();
            sut.OnBecomeActive();
            MainViewEvents.PageUpKeyPressed.Publish();
            Assert.Multiple(() =>
            {
                Assert.IsTrue(eventReceived);
                Assert.IsFalse(sut.ShowSearchDetailsView);
            });
        }

        [Test]
        public void WhenPageUpKeyPressedOnActiveSearchViewAndIsShowingDialog_DoesNotPublishSearchViewPageUpKeyPressedEvent()
        {
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(false);
            _searchViewModel.Setup(x => x.NavigateToSearchDetailsRequestStream).Returns(Observable.Empty<ISearchResultSeeMoreItem>());
            // As with page-down, a showing dialog should suppress the page-up event.
            _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

            bool eventReceived = false;
            using var subscription = EventsHub.EventsStream<PageUpKeyPressed>().Subscribe(_ => eventReceived = true);
            using var sut = CreateSut();
            sut.OnBecomeActive();
            MainViewEvents.PageUpKeyPressed.Publish();
            Assert.Multiple(() =>
            {
                Assert.IsFalse(eventReceived);
                Assert.IsFalse(sut.ShowSearchDetailsView);
            });
        }

        [Test]
        public void WhenPageDownKeyPressedOnInactiveSearchView_DoesNotPublishSearchViewPageDownKeyPressedEvent()
        {
            // No IsShowingDialog setup here; these tests rely on deactivation alone to stop
            // forwarding.
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(false);
            _searchViewModel.Setup(x => x.NavigateToSearchDetailsRequestStream).Returns(Observable.Empty<ISearchResultSeeMoreItem>());

            bool eventReceived = false;
            using var subscription = EventsHub.EventsStream<PageDownKeyPressed>().Subscribe(_ => eventReceived = true);
            using var sut = CreateSut();
            sut.OnBecomeActive();
            // Going inactive after activation must stop forwarding, so the publish below should
            // not reach the subscriber.
            sut.OnBecomeInactive();
            MainViewEvents.PageDownKeyPressed.Publish();
            Assert.Multiple(() =>
            {
                Assert.IsFalse(eventReceived);
                Assert.IsFalse(sut.ShowSearchDetailsView);
            });
        }

        [Test]
        public void WhenPageUpKeyPressedOnInactiveSearchView_DoesNotPublishSearchViewPageUpKeyPressedEvent()
        {
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(false);
            _searchViewModel.Setup(x => x.NavigateToSearchDetailsRequestStream).Returns(Observable.Empty<ISearchResultSeeMoreItem>());

            bool eventReceived = false;
            using var subscription = EventsHub.EventsStream<PageUpKeyPressed>().Subscribe(_ => eventReceived = true);
            using var sut = CreateSut();
            sut.OnBecomeActive();
            // Mirrors the page-down inactive test: activate, then deactivate, before publishing
            // the page-up event.
            sut.OnBecomeInactive();
            MainViewEvents.PageUpKeyPressed.Publish();
            Assert.Multiple(() =>
            {
                Assert.IsFalse(eventReceived);
                Assert.IsFalse(sut.ShowSearchDetailsView);
            });
        }

        /// <summary>
        /// Applies baseline mock setups shared by every test, then builds the view model from
        /// IoCContainer.Instance. Tests add their own setups before calling this, so the view model
        /// is constructed only after all setups are in place.
        /// </summary>
        private SearchTabViewModel CreateSut()
        {
            // Fixes the unlimited state to NotOwned for every test.
            _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.NotOwned);
            // Explicit Dispose setups on both child view-model mocks configure the calls that may
            // occur when the sut is disposed by the tests' using declarations.
            _searchViewModel.Setup(x => x.Dispose());
            _searchDetailsViewModel.Setup(x => x.Dispose());
            // Empty streams complete without values, so no go-back request, login, registration or
            // logout signal reaches the view model during a test.
            _searchDetailsViewModel.Setup(x => x.GoBackRequestStream).Returns(Observable.Empty<Unit>());
            _userManager.Setup(x => x.LoginResultStream).Returns(Observable.Empty<Optional.Option<SignInData, SingInError>>());
            _userManager.Setup(x => x.RegisterResultStream).Returns(Observable.Empty<Optional.Option<SignInData, SingInError>>());
            _userManager.Setup(x => x.LogoutInProgress).Returns(Observable.Empty<bool>());
            return new SearchTabViewModel(IoCContainer.Instance);
        }
    }
}
