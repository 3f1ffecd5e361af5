/*
 * Tests the navigation service's page, modal and popup handling and its reaction to app lifecycle
 * events. Each test builds a service over the shared container and calls PerformInitialNavigation
 * to put a root page inside a TestNavigationPage and a TestWindow. It then calls NavigateTo,
 * GoBack, ResetNavigationStack, ClosePopup or the popup-removal methods and checks the counts and
 * titles on the navigation stack, modal stack and popup stack. Target pages are created by name
 * through the NavigationRegistry factories that RegisterPages installs. Several navigation tasks
 * are not awaited, so those tests wait on WaitOneInteractionCompletedAsync from the popup
 * navigation before asserting.
 */
using Ralmetra.Events;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.Extensions;
using Ralmetra.Mobile.Tests.Utils.Navigation;
using Ralmetra.Navigation;
using Ralmetra.Tests.IoC;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Pages;
using Moq;
using NUnit.Framework;
using TestPage = TestPages.TestPage;

namespace Ralmetra.Tests.Navigation;

[TestFixture]
public partial class AppNavigationServiceTests
{
    #region Setup & Helpers

    /// <summary>
    /// Each constant is both the registry key passed to NavigateTo and the Title of the page its
    /// factory builds, so a title assertion shows which registration produced a page; nameof makes
    /// each value equal its own identifier, for example "TestPage".
    /// </summary>
    private const string RootPage = nameof(RootPage);
    private const string TestPage = nameof(TestPage);
    private const string TestPopupPage = nameof(TestPopupPage);
    private const string TestDisposablePopupPage = nameof(TestDisposablePopupPage);
    private const string TestPageForStackReset = nameof(TestPageForStackReset);
    private const string ExceptionTestPage = nameof(ExceptionTestPage);
    private const string MainViewTestPage = nameof(MainViewTestPage);

    /// <summary>
    /// The navigation page that hosts the root page. PerformInitialNavigation takes it from the
    /// root page's Parent, and tests read its Stack and ModalStack to check where pages were
    /// placed.
    /// </summary>
    private TestNavigationPage _navPage;
    /// <summary>
    /// The window that PerformInitialNavigation gives the navigation page to, so the page is
    /// attached to a window during navigation.
    /// </summary>
    private TestWindow _window;
    /// <summary>
    /// The container handed to every service instance. Tests resolve IPopupNavigation from it to
    /// inspect and wait on popups, and PerformInitialNavigation registers the service under test in
    /// it.
    /// </summary>
    private IContainer _container;
    /// <summary>
    /// Mocked window lookup. PerformInitialNavigation sets it to return the fixture's test window
    /// for Application.Current, and one NavigateTo test points it at a different window.
    /// </summary>
    private Mock<IAppWindowManager> _appWindowManager;
    private Mock<IPlatformInfo> _platformInfo;

    /// <summary>
    /// Runs once after every test in the fixture has finished.
    /// </summary>
    [OneTimeTearDown]
    public void OneTimeTearDown()
    {
        // Clears the static application reference so that no application object left here carries
        // over into later fixtures.
        Application.Current = null;
    }

    [Test]
    public void Constructor_ThrowsANE_WhenContainerIsNull()
    {
        // The service must reject a null container right away, before any navigation is attempted.
        Assert.Throws<ArgumentNullException>(() => { _ = new AppNavigationService(null!); });
    }


    /// <summary>
    /// Both foreground-style events must lead to exactly one OnResume call. The lifecycle-aware
    /// view model is only the root page's BindingContext, so the service has to reach it through
    /// the current page.
    /// </summary>
    [TestCase(EventPublisherHelper.AppEvent.MainViewStarted)]
    [TestCase(EventPublisherHelper.AppEvent.AppEntersForeground)]
    public async Task Constructor_CallsOnResume_WhenGivenEventIsFiredAndCurrentPageIsAppLifecycleAware(EventPublisherHelper.AppEvent eventToPublish)
    {
        var applicationLifecycleAwareViewModel = new TestViewModels.ApplicationLifecycleAwareTestViewModel();

        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage { BindingContext = applicationLifecycleAwareViewModel });

        // GetEvent returns the publishing action, and calling it fires the event. The count is
        // read right after, so the test expects the handler to have run by the time Publish
        // returns.
        EventPublisherHelper.GetEvent(eventToPublish)();

        Assert.AreEqual(1, applicationLifecycleAwareViewModel.OnResumeCalledCount);
    }

    /// <summary>
    /// Like the test above, but a popup sits over the root page. The popup's own view model is a
    /// plain TestViewModel, so the resume call must still go to the page underneath.
    /// </summary>
    [TestCase(EventPublisherHelper.AppEvent.MainViewStarted)]
    [TestCase(EventPublisherHelper.AppEvent.AppEntersForeground)]
    public async Task Constructor_CallsOnResume_WhenPopupIsPresentAndGivenEventIsFiredAndCurrentPageIsAppLifecycleAware(EventPublisherHelper.AppEvent eventToPublish)
    {
        var applicationLifecycleAwareViewModel = new TestViewModels.ApplicationLifecycleAwareTestViewModel();

        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage { BindingContext = applicationLifecycleAwareViewModel });

        // The navigation task is discarded. Waiting for one completed popup interaction is what
        // ensures the popup is shown before the event fires.
        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        EventPublisherHelper.GetEvent(eventToPublish)();

        Assert.AreEqual(1, applicationLifecycleAwareViewModel.OnResumeCalledCount);
    }

    /// <summary>
    /// The root here is a main-view page. The lifecycle call is expected on the view model of its
    /// current inner view, not on a BindingContext.
    /// </summary>
    [TestCase(EventPublisherHelper.AppEvent.MainViewStarted)]
    [TestCase(EventPublisherHelper.AppEvent.AppEntersForeground)]
    public async Task Constructor_CallsOnResume_WhenGivenEventIsFiredAndCurrentPageIsAppLifecycleAwareMainView(EventPublisherHelper.AppEvent eventToPublish)
    {
        var rootPage = new MainViewTestPage();

        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, rootPage);

        EventPublisherHelper.GetEvent(eventToPublish)();

        // The cast assumes that MainViewTestPage exposes an ApplicationLifecycleAwareTestViewModel
        // as its current view model; any other type would make the cast throw.
        Assert.AreEqual(1, ((TestViewModels.ApplicationLifecycleAwareTestViewModel)rootPage.ViewModelOfCurrentView).OnResumeCalledCount);
    }

    /// <summary>
    /// Mirror of the resume test for the background-style events, which must give exactly one
    /// OnSleep call.
    /// </summary>
    [TestCase(EventPublisherHelper.AppEvent.MainViewStopped)]
    [TestCase(EventPublisherHelper.AppEvent.AppEntersBackground)]
    public async Task Constructor_CallsOnSleep_WhenGivenEventIsFiredAndCurrentPageIsAppLifecycleAware(EventPublisherHelper.AppEvent eventToPublish)
    {
        var applicationLifecycleAwareViewModel = new TestViewModels.ApplicationLifecycleAwareTestViewModel();

        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage { BindingContext = applicationLifecycleAwareViewModel });

        EventPublisherHelper.GetEvent(eventToPublish)();

        Assert.AreEqual(1, applicationLifecycleAwareViewModel.OnSleepCalledCount);
    }

    /// <summary>
    /// The sleep call must still reach the page under an open popup, not the popup itself.
    /// </summary>
    [TestCase(EventPublisherHelper.AppEvent.MainViewStopped)]
    [TestCase(EventPublisherHelper.AppEvent.AppEntersBackground)]
    public async Task Constructor_CallsOnSleep_WhenPopupIsPresentAndGivenEventIsFiredAndCurrentPageIsAppLifecycleAware(EventPublisherHelper.AppEvent eventToPublish)
    {
        var applicationLifecycleAwareViewModel = new TestViewModels.ApplicationLifecycleAwareTestViewModel();

        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage { BindingContext = applicationLifecycleAwareViewModel });

        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        EventPublisherHelper.GetEvent(eventToPublish)();

        Assert.AreEqual(1, applicationLifecycleAwareViewModel.OnSleepCalledCount);
    }

    /// <summary>
    /// The sleep call must reach the main view's current inner view model.
    /// </summary>
    [TestCase(EventPublisherHelper.AppEvent.MainViewStopped)]
    [TestCase(EventPublisherHelper.AppEvent.AppEntersBackground)]
    public async Task Constructor_CallsOnSleep_WhenGivenEventIsFiredAndCurrentPageIsAppLifecycleAwareMainView(EventPublisherHelper.AppEvent eventToPublish)
    {
        var rootPage = new MainViewTestPage();

        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, rootPage);

        EventPublisherHelper.GetEvent(eventToPublish)();

        Assert.AreEqual(1, ((TestViewModels.ApplicationLifecycleAwareTestViewModel)rootPage.ViewModelOfCurrentView).OnSleepCalledCount);
    }

    /// <summary>
    /// Maps an enum value to the action that publishes the matching app or UI event. TestCase
    /// attributes only accept constant arguments such as enum values, not delegates, so the tests
    /// pass the enum and resolve the action here.
    /// </summary>
    public static class EventPublisherHelper
    {
        private static void AppEntersForeground()
        {
            AppEvents.AppEntersForeground.Publish();
        }

        private static void AppEntersBackground()
        {
            AppEvents.AppEntersBackground.Publish();
        }

        private static void MainViewStarted()
        {
            UiEvents.MainViewStarted.Publish();
        }

        private static void MainViewStopped()
        {
            UiEvents.MainViewStopped.Publish();
        }

        /// <summary>
        /// Any value outside the four named members, for example (AppEvent)99, falls to the discard
        /// arm and throws ArgumentException.
        /// </summary>
        public static Action GetEvent(AppEvent eventName) => eventName switch
        {
            AppEvent.AppEntersForeground => AppEntersForeground,
            AppEvent.AppEntersBackground => AppEntersBackground,
            AppEvent.MainViewStarted => MainViewStarted,
            AppEvent.MainViewStopped => MainViewStopped,
            _ => throw new ArgumentException("Invalid event name"),
        };

        /// <summary>
        /// The names of the four events the tests can publish. The first two are app-level events
        /// and the last two are UI events, matching the publish methods above.
        /// </summary>
        public enum AppEvent
        {
            AppEntersForeground,
            AppEntersBackground,
            MainViewStarted,
            MainViewStopped,
        }
    }

    #endregion

    #region NavigateTo

    [Test]
    public void NavigateTo_ThrowsANE_WhenTargetIsNull()
    {
        using var sut = new AppNavigationService(_container);
        // A null target name must throw at the call rather than surface through the error event.
        Assert.Throws<ArgumentNullException>(() => { sut.NavigateTo(null!); });
    }

    [Test]
    public void NavigateTo_ThrowsANE_WhenNavParamsIsNull()
    {
        using var sut = new AppNavigationService(_container);
        // A null parameters argument is rejected in the same way as a null target.
        Assert.Throws<ArgumentNullException>(() => { sut.NavigateTo(TestPage, null!); });
    }

    /// <summary>
    /// The ExceptionTestPage factory attaches an ExceptionTestViewModel. The test expects the
    /// failure to be reported once through the navigation error event instead of as an exception
    /// escaping the call.
    /// </summary>
    [Test]
    public async Task NavigateTo_PublishesNavigationErrorEvent_WhenExceptionIsThrown()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        // The task is kept but not awaited. The popup interaction wait below is what lets the
        // failing navigation finish before the event count is checked.
        var task = sut.NavigateTo(ExceptionTestPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        _ = _navErrorEvent.Received(1).Publish(Arg.Any<NavigationErrorEventArgs>());
    }

    /// <summary>
    /// An empty name has no registry entry. The service is expected to report that once through the
    /// error event.
    /// </summary>
    [Test]
    public async Task NavigateTo_PublishesNavigationErrorEvent_WhenTargetPageIsInvalid()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        var task = sut.NavigateTo(string.Empty);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        _ = _navErrorEvent.Received(1).Publish(Arg.Any<NavigationErrorEventArgs>());
    }

    /// <summary>
    /// After initial setup the window lookup is redirected to a new window. NavigateTo is then
    /// expected to place the target page in whatever window the manager returns, not the one
    /// created during setup.
    /// </summary>
    [Test]
    public async Task NavigateTo_ReplacesPageInWindow_WhenWindowExistsDuringAbsoluteNavigationHandling()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        // The window is disposed when the test ends; it only exists to receive the new page.
        using var testWindow = new TestWindow();
        _appWindowManager.Setup(x => x.GetWindow(Application.Current)).Returns(testWindow);

        await sut.NavigateTo(TestPage);

        Assert.NotNull(testWindow.Page);
        Assert.AreEqual(TestPage, testWindow.Page.Title);
        // The test expects the page placed in the window to have an empty Key.
        Assert.AreEqual(string.Empty, testWindow.Page.Key);
    }

    /// <summary>
    /// When the current page is a main view, a content page target goes onto the modal stack. The
    /// root stays alone on Stack and the popup stack stays empty.
    /// </summary>
    [Test]
    public async Task NavigateTo_NavigatesToContentPage_WhenCurrentPageIsMainViewAndTargetPageIsContentPage()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new MainViewTestPage());

        await sut.NavigateTo(TestPage);

        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(1, _navPage.ModalStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(MainViewTestPage, (_navPage.Stack[0] as MainViewTestPage)?.Title);
        Assert.AreEqual(TestPage, (_navPage.ModalStack[0] as Page)?.Title);
        AssertModalStackPageReloadPreventionSubscriptionsAreSet(_navPage.ModalStack[0]);
        // OnNavigating must have run once and OnNavigated not at all by the time the awaited
        // NavigateTo returns.
        Assert.AreEqual(1, (_navPage.ModalStack[0] as TestPage)!.OnNavigatingCalledCount);
        Assert.AreEqual(0, (_navPage.ModalStack[0] as TestPage)!.OnNavigatedCalledCount);
    }

    /// <summary>
    /// A popup target goes only to the popup stack. Both the page stack and the modal stack keep
    /// their previous sizes.
    /// </summary>
    [Test]
    public async Task NavigateTo_NavigatesToPopupPage_WhenCurrentPageIsMainViewAndTargetPageIsPopupPage()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new MainViewTestPage());

        await sut.NavigateTo(TestPopupPage);

        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(MainViewTestPage, (_navPage.Stack[0] as MainViewTestPage)?.Title);
        Assert.AreEqual(TestPopupPage, (_container.Resolve<IPopupNavigation>().PopupStack[0] as Page)?.Title);
    }

    /// <summary>
    /// The same modal placement is expected when the root is an ordinary content page rather than a
    /// main view.
    /// </summary>
    [Test]
    public async Task NavigateTo_NavigatesToContentPage_WhenCurrentPageIsContentPageAndTargetPageIsContentPage()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage { Title = RootPage });

        await sut.NavigateTo(TestPage);

        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(1, _navPage.ModalStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(RootPage, (_navPage.Stack[0] as ContentPage)?.Title);
        Assert.AreEqual(TestPage, (_navPage.ModalStack[0] as Page)?.Title);
        AssertModalStackPageReloadPreventionSubscriptionsAreSet(_navPage.ModalStack[0]);
        Assert.AreEqual(1, (_navPage.ModalStack[0] as TestPage)!.OnNavigatingCalledCount);
        Assert.AreEqual(0, (_navPage.ModalStack[0] as TestPage)!.OnNavigatedCalledCount);
    }

    /// <summary>
    /// A popup shown over an ordinary content page root goes onto the popup stack and leaves the
    /// modal stack empty.
    /// </summary>
    [Test]
    public async Task NavigateTo_NavigatesToPopupPage_WhenCurrentPageIsContentPageAndTargetPageIsPopupPage()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage { Title = RootPage });

        await sut.NavigateTo(TestPopupPage);

        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(RootPage, (_navPage.Stack[0] as ContentPage)?.Title);
        Assert.AreEqual(TestPopupPage, (_container.Resolve<IPopupNavigation>().PopupStack[0] as Page)?.Title);
    }

    /// <summary>
    /// Navigating to the same popup name twice stacks two separate popups. Each NavigateTo runs the
    /// registry factory again, so both entries carry the same title.
    /// </summary>
    [Test]
    public async Task NavigateTo_NavigatesToPopupPage_WhenOtherPopupPageAlreadyShownAndTargetPageIsPopupPage()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        await sut.NavigateTo(TestPopupPage);
        await sut.NavigateTo(TestPopupPage);

        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(2, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(TestPopupPage, (_container.Resolve<IPopupNavigation>().PopupStack[0] as Page)?.Title);
        Assert.AreEqual(TestPopupPage, (_container.Resolve<IPopupNavigation>().PopupStack[1] as Page)?.Title);
    }

    #endregion

    #region GoBack

    [Test]
    public void GoBack_ThrowsANE_WhenNavParamsIsNull()
    {
        using var sut = new AppNavigationService(_container);
        // GoBack rejects a null parameters argument with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => { sut.GoBack(null!); });
    }

    /// <summary>
    /// After initial navigation only the root page is present, so there is nothing to go back to.
    /// The test expects one error event rather than an exception.
    /// </summary>
    [Test]
    public async Task GoBack_PublishesNavigationErrorEvent_WhenNavigationStackIsEmpty()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        await sut.GoBack();

        _ = _navErrorEvent.Received(1).Publish(Arg.Any<NavigationErrorEventArgs>());
    }

    /// <summary>
    /// Goes from a modally pushed content page back to a main-view root. The test expects a true
    /// result, an empty modal stack and the original root instance, not a recreated page.
    /// </summary>
    [Test]
    public async Task GoBack_NavigatesBackToMainView_WhenCurrentPageIsContentPageAndPreviousPageIsMainView()
    {
        using var sut = new AppNavigationService(_container);
        var firstPageInstance = new MainViewTestPage();
        await PerformInitialNavigation(sut, firstPageInstance);

        _ = await sut.NavigateTo(TestPage);
        // The main-page subscription flag is true only in this test, the one case where a content
        // page is pushed over a main view. The parameter set is checked before GoBack and then
        // checked again as reset afterwards.
        var assertSet = new AssertParameterSet()
        {
            ModalStackPageContainsMainPageSubscription = true,
            ReloadPreventionSubscriptions = [],
            Sut = sut
        };
        AssertModalStackPreviousPageSubscriptionsAreSet(assertSet);

        var result = await sut.GoBack();

        Assert.True(result);
        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(firstPageInstance, (_navPage.Stack[0] as MainViewTestPage));
        AssertModalStackPreviousPageSubscriptionsAreReset(assertSet);
    }

    /// <summary>
    /// Closing a popup that sits over a main view should pop only the popup and leave the original
    /// root in place.
    /// </summary>
    [Test]
    public async Task GoBack_NavigatesBackToMainView_WhenPopupPageIsPresentAndPreviousPageIsMainView()
    {
        using var sut = new AppNavigationService(_container);
        var firstPageInstance = new MainViewTestPage();
        await PerformInitialNavigation(sut, firstPageInstance);

        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();
        // This test expects one reload-prevention subscription, named for ResetNavigationStack
        // with an empty argument list, on the TestPopupPage entry while the popup is open, and
        // expects it to be reset after GoBack.
        var assertSet = new AssertParameterSet()
        {
            ModalStackPageContainsMainPageSubscription = false,
            ReloadPreventionSubscriptions = [(nameof(TestPopupPage), ("ReloadPreventionSubscription_ResetNavigationStack", []))],
            Sut = sut
        };
        AssertPopupPreviousPageSubscriptionsAreSet(assertSet);

        var result = await sut.GoBack();

        Assert.True(result);
        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(firstPageInstance, (_navPage.Stack[0] as MainViewTestPage));
        AssertPopupPreviousPageSubscriptionsAreReset(assertSet);
    }

    /// <summary>
    /// Going back from a modal content page to a content-page root must empty the modal stack and
    /// keep the same root instance.
    /// </summary>
    [Test]
    public async Task GoBack_NavigatesBackToContentPage_WhenCurrentPageIsContentPageAndPreviousPageIsContentPage()
    {
        using var sut = new AppNavigationService(_container);
        var firstPageInstance = new ContentPage();
        await PerformInitialNavigation(sut, firstPageInstance);

        _ = await sut.NavigateTo(TestPage);
        var assertSet = new AssertParameterSet()
        {
            ModalStackPageContainsMainPageSubscription = false,
            ReloadPreventionSubscriptions = [],
            Sut = sut
        };
        AssertModalStackPreviousPageSubscriptionsAreSet(assertSet);

        var result = await sut.GoBack();

        Assert.True(result);
        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(firstPageInstance, (_navPage.Stack[0] as ContentPage));
        AssertModalStackPreviousPageSubscriptionsAreReset(assertSet);
    }

    /// <summary>
    /// Going back with a popup over a content-page root must remove the popup and clear its
    /// expected subscriptions.
    /// </summary>
    [Test]
    public async Task GoBack_NavigatesBackToContentPage_WhenPopupPageIsPresentAndPreviousPageIsContentPage()
    {
        using var sut = new AppNavigationService(_container);
        var firstPageInstance = new ContentPage();
        await PerformInitialNavigation(sut, firstPageInstance);

        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();
        var assertSet = new AssertParameterSet()
        {
            ModalStackPageContainsMainPageSubscription = false,
            ReloadPreventionSubscriptions = [(nameof(TestPopupPage), ("ReloadPreventionSubscription_ResetNavigationStack", []))],
            Sut = sut
        };
        AssertPopupPreviousPageSubscriptionsAreSet(assertSet);

        var result = await sut.GoBack();

        Assert.True(result);
        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(firstPageInstance, (_navPage.Stack[0] as ContentPage));
        AssertPopupPreviousPageSubscriptionsAreReset(assertSet);
    }

    /// <summary>
    /// With two popups open, GoBack must remove only the top one. The stack goes from 2 to 1, and
    /// the remaining entry is the first popup, TestPopupPage.
    /// </summary>
    [Test]
    public async Task GoBack_NavigatesBackToPreviousPopupPage_WhenAnotherPopupIsPresent()
    {
        using var sut = new AppNavigationService(_container);
        var firstPageInstance = new ContentPage();
        await PerformInitialNavigation(sut, firstPageInstance);

        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();
        // This second popup is shown only after the first interaction has finished, which keeps
        // the stack order fixed: TestPopupPage below, TestDisposablePopupPage on top.
        _ = sut.NavigateTo(TestDisposablePopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        var result = await sut.GoBack();

        Assert.True(result);
        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(firstPageInstance, (_navPage.Stack[0] as ContentPage));
        Assert.AreEqual(TestPopupPage, (_container.Resolve<IPopupNavigation>().PopupStack[0] as Page)?.Title);
    }

    #endregion

    #region WillHandleBackNavigation

    /// <summary>
    /// With no popups open the service reports that it will not handle back navigation itself.
    /// </summary>
    [Test]
    public async Task WillHandleBackNavigation_ReturnsFalse_WhenNoPopupsArePresent()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        Assert.False(sut.WillHandleBackNavigation());
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
    }

    /// <summary>
    /// The result must be true after each popup is added, not only at the end, and the popup count
    /// must match the number of NavigateTo calls: 1, 2 or 10.
    /// </summary>
    [Test]
    [TestCase(1)]
    [TestCase(2)]
    [TestCase(10)]
    public async Task WillHandleBackNavigation_ReturnsTrue_WhenAtLeastOnePopupIsPresent(int popupCount)
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        for (var i = 0; i < popupCount; i++)
        {
            _ = sut.NavigateTo(TestPopupPage);
            _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();
            Assert.True(sut.WillHandleBackNavigation());
        }

        Assert.True(sut.WillHandleBackNavigation());
        Assert.AreEqual(popupCount, _container.Resolve<IPopupNavigation>().PopupStack.Count);
    }

    #endregion

    #region ResetNavigationStack

    [Test]
    public void ResetNavigationStack_ThrowsANE_WhenTargetIsNull()
    {
        using var sut = new AppNavigationService(_container);
        // A null target name for a stack reset must throw at the call.
        Assert.Throws<ArgumentNullException>(() => { sut.ResetNavigationStack(null!); });
    }

    /// <summary>
    /// Resetting replaces the root, so Stack ends with exactly one page titled with the new name
    /// and nothing remains on the modal stack.
    /// </summary>
    [Test]
    public async Task ResetNavigationStack_SetsNewNavigationStack_WhenNavigationStackIsNotEmptyAndNoPopupsArePresent()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        const string newRootPage = nameof(TestPageForStackReset);
        // The reset task is not awaited. The popup interaction wait below lets it finish before
        // the stacks are checked.
        _ = sut.ResetNavigationStack(newRootPage);
        await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(newRootPage, (_navPage.Stack[0] as ContentPage)?.Title);
    }

    /// <summary>
    /// A reset must also clear any open popups, so the popup stack goes from 1 to 0 while the root
    /// is replaced.
    /// </summary>
    [Test]
    public async Task ResetNavigationStack_SetsNewNavigationStackAndClearsPopupStack_WhenNavigationStackIsNotEmptyAndPopupsArePresent()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        const string newRootPage = nameof(TestPageForStackReset);
        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();
        _ = sut.ResetNavigationStack(newRootPage);
        await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        Assert.AreEqual(1, _navPage.Stack.Count);
        Assert.AreEqual(0, _navPage.ModalStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(newRootPage, (_navPage.Stack[0] as ContentPage)?.Title);
    }

    /// <summary>
    /// A name with no registry entry must lead to one error event and no exception from the reset
    /// call.
    /// </summary>
    [Test]
    public async Task ResetNavigationStack_PublishesNavigationErrorEvent_WhenTargetIsInvalid()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        const string newRootPage = "This page does not exist";
        _ = sut.ResetNavigationStack(newRootPage);
        await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        _ = _navErrorEvent.Received(1).Publish(Arg.Any<NavigationErrorEventArgs>());
    }

    #endregion

    #region ClosePopup

    [Test]
    public void ClosePopup_ThrowsANE_WhenViewNameIsNull()
    {
        using var sut = new AppNavigationService(_container);
        // ClosePopup rejects a null popup name with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => { sut.ClosePopup(null!); });
    }

    /// <summary>
    /// ClosePopup returns a tuple whose first item is the result. An unknown name must give
    /// NavigationResult.None, leave the one open popup in place and publish PopupNotFoundInStack.
    /// </summary>
    [Test]
    public async Task ClosePopup_ReturnsNoneWithPopupNotFoundInStackException_WhenPopupIsNotInStack()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        _ = sut.NavigateTo(TestPopupPage);

        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        var result = sut.ClosePopup("NonExistentPopupName");

        Assert.AreEqual(NavigationResult.None, result.Item1);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        _ = _navErrorEvent.Received(1).Publish(Arg.Is<NavigationErrorEventArgs>(a => a.Exception == NavigationException.PopupNotFoundInStack));
    }

    /// <summary>
    /// Two popups are requested without awaiting, so TestDisposablePopupPage is lower and
    /// TestPopupPage is on top. Closing the top one leaves the disposable popup as the last entry.
    /// </summary>
    [Test]
    public async Task ClosePopup_ClosesTargetPopup_WhenPopupIsInStack()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        _ = sut.NavigateTo(TestDisposablePopupPage);
        _ = sut.NavigateTo(TestPopupPage);

        // A single interaction wait is used here before asserting, even though both popups were
        // requested without awaiting.
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        var result = sut.ClosePopup(TestPopupPage);

        Assert.AreEqual(NavigationResult.Success, result.Item1);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(TestDisposablePopupPage, (_container.Resolve<IPopupNavigation>().PopupStack.LastOrDefault() as Page)?.Title);
    }

    /// <summary>
    /// Closing the lower popup also removes everything shown after it, so the stack drops from 2 to
    /// 0 in one call.
    /// </summary>
    [Test]
    public async Task ClosePopup_ClosesTargetPopupAndAllPopupsShownAfterTargetPopup_WhenMultiplePopupsAreInStack()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        _ = sut.NavigateTo(TestDisposablePopupPage);
        _ = sut.NavigateTo(TestPopupPage);

        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        var result = sut.ClosePopup(TestDisposablePopupPage);

        Assert.AreEqual(NavigationResult.Success, result.Item1);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
    }

    [Test]
    public async Task ClosePopup_PublishesNavigationErrorEvent_WhenErrorOccurs()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        _ = sut.NavigateTo(TestDisposablePopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        // Ignore event from NavigateTo
        _ = _navErrorEvent.ClearReceivedCalls();

        // An unknown name is what triggers the error path here. After the cleared calls, exactly
        // one new Publish is expected.
        _ = sut.ClosePopup("NonExistentPopupName");

        _ = _navErrorEvent.Received(1).Publish(Arg.Any<NavigationErrorEventArgs>());
    }

    #endregion

    #region WaitToRemoveAllPopups

    /// <summary>
    /// The method reports whether removal finished, and on success the popup stack is empty.
    /// </summary>
    [Test]
    public async Task WaitToRemoveAllPopups_CompletesSuccessfully_WhenPopupsAreRemoved()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        _ = await sut.WaitToRemoveAllPopups();
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
    }

    /// <summary>
    /// The token cancels after 1 ms. The test expects this to happen before removal completes, so
    /// the method returns false and the popup is still on the stack; the outcome depends on the
    /// removal taking longer than that delay.
    /// </summary>
    [Test]
    public async Task WaitToRemoveAllPopups_CancelsSuccessfully_WhenCancellationTokenIsCancelled()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        using var cts = new CancellationTokenSource();
        cts.CancelAfter(TimeSpan.FromMilliseconds(1));
        var didPopupRemovalSucceed = await sut.WaitToRemoveAllPopups(cts.Token);

        Assert.AreEqual(false, didPopupRemovalSucceed);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
    }

    #endregion

    #region PopAllPopups

    /// <summary>
    /// Popping with one popup open must leave the popup stack empty.
    /// </summary>
    [Test]
    public async Task PopAllPopups_RemovesAllPopups_WhenPopupStackIsNotEmpty()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        _ = sut.NavigateTo(TestPopupPage);
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();

        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);

        await sut.PopAllPopups();

        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
    }

    /// <summary>
    /// Popping with no popups open is expected to complete without error and leave the count at 0.
    /// </summary>
    [Test]
    public async Task PopAllPopups_DoesNothing_WhenPopupStackIsEmpty()
    {
        using var sut = new AppNavigationService(_container);
        await PerformInitialNavigation(sut, new ContentPage());

        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);

        await sut.PopAllPopups();

        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Shared arrangement step that tests call before acting. The root is wrapped in a navigation
    /// page, the page factories are registered, and the container's service registration is
    /// replaced with this instance so any code resolving the interface from the container gets the
    /// same service. The navigation page is then put into a new window, the window lookup is
    /// pointed at that window, and the helper waits for the navigation page and popup layer to
    /// settle. It throws InvalidOperationException if the root's parent is not a
    /// TestNavigationPage.
    /// </summary>
    private async Task PerformInitialNavigation(IAppNavigationService appNavigationService, Page rootPage)
    {
        _ = appNavigationService.SetRootPageAndNavigationPage(rootPage);

        RegisterPages();
        // The existing registration is removed first and the instance under test is registered
        // afterwards, so resolving the interface gives this test's service.
        _container.GetTestContainer().Unregister<IAppNavigationService>();
        _container.GetTestContainer().RegisterInstance(appNavigationService, typeof(IAppNavigationService));

        var testWindow = new TestWindow();
        // The navigation page is found through the root page's Parent, so this call must come
        // after SetRootPageAndNavigationPage has wrapped the root.
        _navPage = rootPage.Parent as TestNavigationPage ?? throw new InvalidOperationException("Parent is not the expected type");

        _window = testWindow;
        testWindow.Page = _navPage;
        // Setting Page on the window is expected to link the navigation page back to it. This
        // check stops the test early if that link did not form.
        Assert.AreEqual(_window, _navPage.Window);

        // The window manager must hand back this window for the current application, or
        // navigations that look up a window would not find the test window.
        _appWindowManager.Setup(x => x.GetWindow(Application.Current)).Returns(testWindow);

        // Pops the navigation stack back to its root so each test starts with the root page on
        // top.
        await _navPage.PopToRootAsync();

        // Waits for one popup interaction to complete before the test starts acting.
        _ = await _container.Resolve<IPopupNavigation>().WaitOneInteractionCompletedAsync();
    }

    /// <summary>
    /// Runs on every PerformInitialNavigation. Each factory creates a new page with a fresh test
    /// view model on every call, so repeated navigation to one name yields distinct instances.
    /// Pages that test disposal use the disposable subclasses below.
    /// </summary>
    private static void RegisterPages()
    {
        NavigationRegistry.Register(TestPage, () => new DisposableContentPage { Title = TestPage, BindingContext = new TestViewModels.TestViewModel() });
        NavigationRegistry.Register(TestPageForStackReset, () => new ContentPage { Title = TestPageForStackReset, BindingContext = new TestViewModels.TestViewModel() });
        NavigationRegistry.Register(TestPopupPage, () => new PopupPage { Title = TestPopupPage, BindingContext = new TestViewModels.TestViewModel() });
        NavigationRegistry.Register(TestDisposablePopupPage, () => new DisposablePopupPage { Title = TestDisposablePopupPage, BindingContext = new TestViewModels.TestViewModel() });
        NavigationRegistry.Register(ExceptionTestPage, () => new ContentPage { Title = ExceptionTestPage, BindingContext = new TestViewModels.ExceptionTestViewModel() });
    }

    /// <summary>
    /// Popup page that counts Dispose calls so tests can see whether the service disposed it. Each
    /// call adds one, so disposing twice shows as 2.
    /// </summary>
    public class DisposablePopupPage : PopupPage, IDisposable
    {
        public int DisposeCalledCount { get; private set; }

        public void Dispose()
        {
            DisposeCalledCount++;
        }
    }

    /// <summary>
    /// Content page with the same Dispose counter. It is the type the TestPage registration
    /// creates.
    /// </summary>
    public class DisposableContentPage : ContentPage, IDisposable
    {
        public int DisposeCalledCount { get; private set; }

        public void Dispose()
        {
            DisposeCalledCount++;
        }
    }

    #endregion
}
