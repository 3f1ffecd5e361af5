/*
 * Tests AppNavigationService against a shared container, checking both what ends up on the page
 * and popup stacks and how many times each view model's lifecycle hooks run. Every test except the
 * first follows the same order: build a fresh service from _container, call
 * PerformInitialNavigation with a root page, then call NavigateTo with a page or popup key and
 * assert. The view models count their calls, so each assertion pins an exact number of Initialize,
 * NavigatedTo, NavigatedFrom, Destroy or Dispose calls. The using declarations dispose each
 * service when its test ends.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Mopups.Interfaces;
using Mopups.Pages;
using NUnit.Framework;
using Optional.Unsafe;
using TestViewModels;
using Unit = System.Reactive.Unit;

namespace Ralmetra.Tests.Navigation;

[TestFixture]
public partial class AppNavigationServiceTests
{
    [Test]
    public async Task GetBackWhenNoHistoryTest()
    {
        // Only the subscription below sets this flag, and it is read right after GoBack is
        // awaited, so the Error event must be delivered by the time GoBack completes.
        var wasEventPublished = false;
        // The subscription is made before GoBack is called so the published error can reach it;
        // Take(1) ends the subscription after the first Error event.
        EventsHub.EventsStream<Ralmetra.Navigation.NavigationEvents.Error>()
            .Take(1)
            .Subscribe(
                x =>
                {
                    wasEventPublished = true;
                });
        using var navigationService = new AppNavigationService(_container);
        // No initial navigation has run here, so there is no history to return to; the expected
        // result is an empty value plus an Error event rather than an exception.
        var result = await navigationService.GoBack(animated: true);
        Assert.IsFalse(result.HasValue);
        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public async Task NavigationTest()
    {
        // The TestViewModel is set as BindingContext so its call counters can be read back from
        // the navigation page's root.
        var firstPage = new ContentPage()
        {
            Title = RootPage,
            BindingContext = new TestViewModel()
        };

        using var navigationService = new AppNavigationService(_container);
        // The stack and counter assertions below all assume this has already placed firstPage as
        // the root of _navPage.
        await PerformInitialNavigation(navigationService, firstPage);

        //Check NavigateTo page
        var navToPageResult = await navigationService.NavigateTo(TestPage, false, true);
        Assert.IsTrue(navToPageResult.HasValue);

        Assert.AreEqual(firstPage, _navPage.RootPage);
        Assert.AreEqual(TestPage, _navPage.CurrentPage.Title);
        // Two entries: the root page plus the page pushed by NavigateTo.
        Assert.AreEqual(2, _navPage.Navigation.NavigationStack.Count);
        // A plain page route must leave the popup stack untouched.
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        
        var rootPageViewModel = (TestViewModel)_navPage.RootPage.BindingContext;

        //Check RootPage VM calls
        Assert.AreEqual(1, rootPageViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(0, rootPageViewModel.NavigatedToCalledCount);

        var firstChildPageViewModel = (TestViewModel)_navPage.CurrentPage.BindingContext;
        
        //Check New Page VM calls
        Assert.AreEqual(1, firstChildPageViewModel.InitializeCalledCount);
        Assert.AreEqual(0, firstChildPageViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(1, firstChildPageViewModel.NavigatedToCalledCount);
    }

    [Test]
    public async Task NavigationWithAppLifecyclePageViewModelTest()
    {
        // The view model of this page is read through ViewModelOfCurrentView rather than
        // BindingContext.
        var mainViewPage = new MainViewTestPage();

        using var navigationService = new AppNavigationService(_container);
        await PerformInitialNavigation(navigationService, mainViewPage);

        //Check NavigateTo page
        var navToPageResult = await navigationService.NavigateTo(TestPage, false, true);
        Assert.IsTrue(navToPageResult.HasValue);

        Assert.AreEqual(mainViewPage, _navPage.RootPage);
        Assert.AreEqual(TestPage, _navPage.CurrentPage.Title);
        Assert.AreEqual(2, _navPage.Navigation.NavigationStack.Count);
        // The cast checks that this page's view model is an
        // ApplicationLifecycleAwareTestViewModel.
        var rootPageViewModel = (ApplicationLifecycleAwareTestViewModel)mainViewPage.ViewModelOfCurrentView;
        
        //Check RootPage VM calls
        Assert.AreEqual(1, rootPageViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(0, rootPageViewModel.NavigatedToCalledCount);

        var firstChildPageViewModel = (TestViewModel)_navPage.CurrentPage.BindingContext;
        
        //Check New Page VM calls
        Assert.AreEqual(1, firstChildPageViewModel.InitializeCalledCount);
        Assert.AreEqual(0, firstChildPageViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(1, firstChildPageViewModel.NavigatedToCalledCount);
    }

    [Test]
    public async Task NavigationWithPopupPageTest()
    {
        var firstPage = new ContentPage()
        {
            Title = RootPage,
            BindingContext = new TestViewModel()
        };
        
        using var navigationService = new AppNavigationService(_container);
        await PerformInitialNavigation(navigationService, firstPage);

        //Check NavigateTo popup page
        var navToPopUpPageResult = await navigationService.NavigateTo(TestPopupPage, false, true);
        Assert.IsTrue(navToPopUpPageResult.HasValue);

        Assert.AreEqual(firstPage, _navPage.RootPage);
        Assert.AreEqual(RootPage, _navPage.CurrentPage.Title);
        // The navigation stack keeps only the root because the popup is not pushed there.
        Assert.AreEqual(1, _navPage.Navigation.NavigationStack.Count);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        
        var rootPageViewModel = (TestViewModel)_navPage.RootPage.BindingContext;
        
        // The root's view model still gets NavigatedFrom once even though the popup only overlays
        // it.
        Assert.AreEqual(1, rootPageViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(0, rootPageViewModel.NavigatedToCalledCount);
        
        // With exactly one popup open, First() is that popup.
        var popupPage = _container.Resolve<IPopupNavigation>().PopupStack.First();
        var popupPageViewModel = (TestViewModel)popupPage.BindingContext;
        
        Assert.AreEqual(1, popupPageViewModel.InitializeCalledCount);
        Assert.AreEqual(0, popupPageViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(1, popupPageViewModel.NavigatedToCalledCount);
    }

    [Test]
    public async Task NavigationWithAppLifecyclePageViewModelAndPopupPageTest()
    {
        var mainViewPage = new MainViewTestPage();

        using var navigationService = new AppNavigationService(_container);
        await PerformInitialNavigation(navigationService, mainViewPage);

        //Check NavigateTo popup page
        var navToPopUpPageResult = await navigationService.NavigateTo(TestPopupPage, false, true);
        Assert.IsTrue(navToPopUpPageResult.HasValue);

        Assert.AreEqual(mainViewPage, _navPage.RootPage);
        Assert.AreEqual(MainViewTestPage, _navPage.CurrentPage.Title);
        Assert.AreEqual(1, _navPage.Navigation.NavigationStack.Count);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        
        var rootPageViewModel = (ApplicationLifecycleAwareTestViewModel)mainViewPage.ViewModelOfCurrentView;
        
        Assert.AreEqual(1, rootPageViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(0, rootPageViewModel.NavigatedToCalledCount);
        
        var popupPage = _container.Resolve<IPopupNavigation>().PopupStack.First();
        var popupPageViewModel = (TestViewModel)popupPage.BindingContext;
        
        Assert.AreEqual(1, popupPageViewModel.InitializeCalledCount);
        Assert.AreEqual(0, popupPageViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(1, popupPageViewModel.NavigatedToCalledCount);
    }

    [Test]
    public async Task NavigationWithMultiplePopups()
    {
        // Nothing asserts on this title.
        var firstPage = new ContentPage()
        {
            Title = "FirstPage",
            BindingContext = new TestViewModel()
        };
        
        using var navigationService = new AppNavigationService(_container);
        await PerformInitialNavigation(navigationService, firstPage);

        await navigationService.NavigateTo(TestPopupPage, false, true);

        // The first popup's view model is captured now, while it is the only popup, so it can be
        // checked after the second popup is popped.
        var firstPopupPageViewModel = _container.Resolve<IPopupNavigation>().PopupStack.First().BindingContext;

        await navigationService.NavigateTo(TestDisposablePopupPage, false, true);

        // The test treats Last() as the most recently pushed popup; both the page and its view
        // model are kept because GoBack removes them from the stack.
        var secondPopupPage = _container.Resolve<IPopupNavigation>().PopupStack.Last();
        var secondPopupPageViewModel = secondPopupPage.BindingContext;

        Assert.AreEqual(2, _container.Resolve<IPopupNavigation>().PopupStack.Count);

        // With two popups open, GoBack is expected to pop only the top one, taking the count from
        // 2 to 1.
        var result = await navigationService.GoBack(true);
        
        Assert.IsTrue(result.HasValue);
        Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        // The removed popup's view model should get NavigatedFrom, Destroy and Dispose exactly
        // once each.
        Assert.AreEqual(1, ((TestViewModel)secondPopupPageViewModel).NavigatedFromCalledCount);
        Assert.AreEqual(1, ((TestViewModel)secondPopupPageViewModel).DestroyCalledCount);
        Assert.AreEqual(1, ((TestViewModel)secondPopupPageViewModel).DisposeCalledCount);
        // The removed DisposablePopupPage itself is also expected to be disposed once.
        Assert.AreEqual(1, ((DisposablePopupPage)secondPopupPage).DisposeCalledCount);
        // Two NavigatedTo calls: once when the first popup opened and once when it became the top
        // popup again after GoBack.
        Assert.AreEqual(2, ((TestViewModel)firstPopupPageViewModel).NavigatedToCalledCount);
    }
}
