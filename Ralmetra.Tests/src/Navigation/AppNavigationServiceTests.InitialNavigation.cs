/*
 * Tests for AppNavigationService: the first navigation into a wrapping navigation page, later
 * pushes of pages and popups, failures reported on the events hub, replacing the root, and
 * clearing popups. Each test builds a service over the shared _container and then calls the
 * private PerformInitialNavigation helper, which registers a factory that stores the created page
 * in _navPage and navigates to it as root. Assertions then read _navPage, _window.Page and the
 * popup navigation resolved from the container.
 */
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Navigation;
using Ralmetra.Tests.Navigation.TestPages;
using Ralmetra.Tests.TestViewModels;
using Microsoft.Maui.Controls;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Tests.Navigation;

[TestFixture]
public partial class AppNavigationServiceTests
{
    [Test]
    public async Task PerformInitialNavigation()
    {
        var rootPage = new ContentPage { Title = RootPage, BindingContext = new TestViewModel() };

        using var appNavigationService = new AppNavigationService(_container);

        await PerformInitialNavigation(appNavigationService, rootPage);

        // Two popup navigations in a row: the navigation stack is expected to stay at the root
        // page alone while the popup stack grows to two.
        await appNavigationService.NavigateTo(TestPopupPage);

        var pageTransitionResult = await appNavigationService.NavigateTo(TestPopupPage);

        Assert.IsTrue(pageTransitionResult.HasValue);

        Assert.AreEqual(rootPage, _navPage!.RootPage);
        Assert.AreEqual(RootPage, _navPage.CurrentPage.Title);
        Assert.AreEqual(1, _navPage.Navigation.NavigationStack.Count);
        Assert.AreEqual(2, _container.Resolve<Mopups.Interfaces.IPopupNavigation>().PopupStack.Count);
        // The root view model should see NavigatedFrom only once, for the first popup, not again
        // when the second popup opens over the first.
        Assert.AreEqual(1, ((TestViewModel)_navPage.RootPage.BindingContext).NavigatedFromCalledCount);

        var popup = _container.Resolve<Mopups.Interfaces.IPopupNavigation>().PopupStack.First();

        // The count checks below only pass if First is the earlier popup and Last is the one just
        // opened.
        var prevPopup = _container.Resolve<Mopups.Interfaces.IPopupNavigation>().PopupStack.First();
        var newPopup = _container.Resolve<Mopups.Interfaces.IPopupNavigation>().PopupStack.Last();

        Assert.AreEqual(1, ((TestViewModel)prevPopup.BindingContext).NavigatedFromCalledCount);
        Assert.AreEqual(1, ((TestViewModel)newPopup.BindingContext).InitializeCalledCount);
        Assert.AreEqual(0, ((TestViewModel)newPopup.BindingContext).NavigatedFromCalledCount);
        Assert.AreEqual(1, ((TestViewModel)newPopup.BindingContext).NavigatedToCalledCount);
    }

    /// <summary>
    /// Stays null until the registered factory runs during initial navigation, so tests read it
    /// only after PerformInitialNavigation has finished.
    /// </summary>
    private TestNavigationPage? _navPage;

    [Test]
    public async Task PerformInitialNavigationError()
    {
        Ralmetra.Navigation.NavigationEvents.Error? error = null;
        bool wasEventPublished = false;
        // Subscribed before navigating so the event is not missed; Take(1) keeps only the first
        // Error and then ends the subscription.
        EventsHub.EventsStream<Ralmetra.Navigation.NavigationEvents.Error>().Take(1).Subscribe(err =>
        {
            error = err;
            wasEventPublished = true;
        });
        var rootPage = new ContentPage { Title = RootPage };

        using var appNavigationService = new AppNavigationService(_container);

        await PerformInitialNavigation(appNavigationService, rootPage);

        var pageTransitionResult = await appNavigationService.NavigateTo(ExceptionTestPage);

        // A failed navigation yields an empty result, and the exception is reported only through
        // the Error event.
        Assert.IsFalse(pageTransitionResult.HasValue);
        Assert.IsTrue(wasEventPublished);
        Assert.IsInstanceOf<Exception>(error!.Exception);
    }

    [Test]
    public async Task PerformInitialNavigationError2()
    {
        Ralmetra.Navigation.NavigationEvents.Error? error = null;
        bool wasEventPublished = false;
        EventsHub.EventsStream<Ralmetra.Navigation.NavigationEvents.Error>().Take(1).Subscribe(err =>
        {
            error = err;
            wasEventPublished = true;
        });
        var rootPage = new ContentPage { Title = RootPage };

        using var appNavigationService = new AppNavigationService(_container);

        await PerformInitialNavigation(appNavigationService, rootPage);

        // This name is never registered, so the lookup is expected to fail with a
        // KeyNotFoundException carried in the Error event.
        var pageTransitionResult = await appNavigationService.NavigateTo("InvalidTestPage");

        Assert.IsFalse(pageTransitionResult.HasValue);
        Assert.IsTrue(wasEventPublished);
        Assert.IsInstanceOf<KeyNotFoundException>(error!.Exception);
    }

    [Test]
    public async Task TestChangeRootPage()
    {
        var mainPage = new MainViewTestPage();

        using var appNavigationService = new AppNavigationService(_container);

        await PerformInitialNavigation(appNavigationService, mainPage);

        await appNavigationService.NavigateTo(TestPage);
        // Page and view model are captured before each push so their teardown counts can be
        // checked once the root is replaced.
        var prevPage = _navPage!.CurrentPage;
        var prevVm = prevPage.BindingContext;
        await appNavigationService.NavigateTo(TestPage);
        var newPage = _navPage!.CurrentPage;
        var newVm = newPage.BindingContext;

        // ValueOrFailure throws if the window has no page, so this line also asserts that one is
        // set.
        var oldRootPage = _window.Page.SomeNotNull().ValueOrFailure();

        Assert.IsInstanceOf<TestNavigationPage>(oldRootPage);
        // Three entries: the wrapped root page plus the two pushed TestPage instances.
        Assert.AreEqual(3, oldRootPage.Navigation.NavigationStack.Count);

        // Passing true replaces the root, which should destroy and dispose both pushed pages and
        // their view models exactly once, leaving a new NavigationPage holding only TestPage.
        var pageTransitionResult = await appNavigationService.NavigateTo(TestPage, true);

        var rootPage = _window.Page.SomeNotNull().ValueOrFailure();

        Assert.IsTrue(pageTransitionResult.HasValue);
        Assert.IsInstanceOf<NavigationPage>(rootPage);
        Assert.AreEqual(1, ((TestViewModel)prevVm!).DestroyCalledCount);
        Assert.AreEqual(1, ((TestViewModel)prevVm!).DisposeCalledCount);
        Assert.AreEqual(1, ((DisposableContentPage)prevPage).DisposeCalledCount);
        Assert.AreEqual(1, ((TestViewModel)newVm!).DestroyCalledCount);
        Assert.AreEqual(1, ((TestViewModel)newVm!).DisposeCalledCount);
        Assert.AreEqual(1, ((DisposableContentPage)newPage!).DisposeCalledCount);

        Assert.AreEqual(1, rootPage.Navigation.NavigationStack.Count);
        Assert.AreEqual(TestPage, rootPage.Navigation.NavigationStack.First().Title);
    }

    private async Task PerformInitialNavigation(IAppNavigationService appNavigationService, Microsoft.Maui.Controls.Page rootPage)
    {
        // The factory assigns _navPage as a side effect, which is how tests get hold of the page
        // the service creates.
        NavigationRegistry.Register("TestNavigationPage",
            () => _navPage = new TestNavigationPage(rootPage));

        await appNavigationService.NavigateTo("TestNavigationPage", true);
    }

    [Test]
    public async Task TestPopAllPopups()
    {
        var rootPage = new ContentPage { Title = RootPage, BindingContext = new TestViewModel() };

        using var appNavigationService = new AppNavigationService(_container);

        await PerformInitialNavigation(appNavigationService, rootPage);

        // Called with no popups open; the result is still expected to have a value and the popup
        // stack to be empty.
        var popAllPopupsResult = await appNavigationService.PopAllPopups(true);

        Assert.IsTrue(popAllPopupsResult.HasValue);
        Assert.AreEqual(0, _container.Resolve<Mopups.Interfaces.IPopupNavigation>().PopupStack.Count);
    }
}
