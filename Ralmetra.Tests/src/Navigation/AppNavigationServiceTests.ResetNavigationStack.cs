/*
 * Tests AppNavigationService's ResetNavigationStack and PopAllPopups against fixture state shared
 * by this partial class: the _container, the _window whose Page holds the navigation stack, the
 * EventsHub, and page-name constants. Each test first calls PerformInitialNavigation to set the
 * root page. It then builds stacks with NavigateTo, checking both the window page's
 * NavigationStack and the PopupStack of the IPopupNavigation resolved from the container. Failures
 * are seen two ways: through the returned Option and through NavigationEvents.Error published on
 * the EventsHub.
 */
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.App;
using Ralmetra.Common.Utils.Core;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Domain.Shared.Navigation;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform.Services.Simple.Message;
using Ralmetra.Mobile.Utils.Logic;
using Ralmetra.Navigation;
using Ralmetra.Navigation.MessageHandling;
using Ralmetra.Navigation.Modals;
using Ralmetra.Navigation.Services;
using Ralmetra.Tests.Navigation.TestViewModels;
using Ralmetra.Tests.Utils;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Pages;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;
using Org.Reactive.Testing;
using Prism.Common;
using Prism.Navigation;

namespace Ralmetra.Tests.Navigation;

public partial class AppNavigationServiceTests {
    [Test]
    public async Task ResetNavigationStack_InvalidPageName() {
        //arrange
        NavigationEvents.Error? error = null;
        var wasEventPublished = false;
        // Take(1) ends the subscription after the first error; the flag and the captured event let
        // the assertions check both that an error was published and which exception it carried.
        EventsHub.EventsStream<NavigationEvents.Error>().Take(1).Subscribe(e => {
            error = e;
            wasEventPublished = true;
        });
        var rootPage = new ContentPage { Title = RootPage, BindingContext = new TestViewModel() };
        using var appNavigationService = new AppNavigationService(_container);

        //act
        await PerformInitialNavigation(appNavigationService, rootPage);
        // An unknown page name does not throw here; the failure comes back as an Option without a
        // value, and the exception goes out on the error stream.
        Option<Unit, Exception> result = await appNavigationService.ResetNavigationStack("InvalidTestPage");

        //assert
        Assert.False(result.HasValue);
        Assert.True(wasEventPublished);
        // The null-forgiving access relies on the previous assertion having passed, since error is
        // only set inside the subscription.
        Assert.IsInstanceOf<KeyNotFoundException>(error!.Exception);
    }

    [Test]
    public async Task ResetNavigationStack_PopupStack() {
        //arrange
        var rootPage = new ContentPage { Title = RootPage, BindingContext = new TestViewModel() };
        using var appNavigationService = new AppNavigationService(_container);

        //act
        await PerformInitialNavigation(appNavigationService, rootPage);
        // One page push plus two popups: the assertions below expect popups to land on the popup
        // stack only, so the navigation stack holds the root and TestPage, which makes 2.
        _ = await appNavigationService.NavigateTo(TestPage);
        _ = await appNavigationService.NavigateTo(TestPopupPage);
        _ = await appNavigationService.NavigateTo(TestPopupPage);

        //assert
        var page = _window.Page.SomeNotNull().ValueOrFailure();
        Assert.AreEqual(2, page.Navigation.NavigationStack.Count);
        Assert.AreEqual(2, _container.Resolve<IPopupNavigation>().PopupStack.Count);

        //act
        Option<Unit, Exception> result = await appNavigationService.ResetNavigationStack(TestPageForStackReset);
        
        //assert
        page = _window.Page.SomeNotNull().ValueOrFailure();
        Assert.IsTrue(result.HasValue);
        // A successful reset empties the popup stack and leaves exactly one page on the navigation
        // stack, the requested page, whose Title is checked.
        Assert.AreEqual(1, page.Navigation.NavigationStack.Count);
        Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        Assert.AreEqual(TestPageForStackReset, page.Navigation.NavigationStack.First().Title);
    }
    
    [Test]
    public async Task ResetNavigationStack_NavigationStack() {
        //arrange
        var rootPage = new ContentPage { Title = RootPage, BindingContext = new TestViewModel() };
        using var appNavigationService = new AppNavigationService(_container);

        //act
        await PerformInitialNavigation(appNavigationService, rootPage);
        _ = await appNavigationService.NavigateTo(TestPage);
        _ = await appNavigationService.NavigateTo(TestPage);

        //assert
        var page = _window.Page.SomeNotNull().ValueOrFailure();
        // Root plus two pushes of the same page name gives 3 entries, so repeated names are
        // stacked rather than merged.
        Assert.AreEqual(3, page.Navigation.NavigationStack.Count);
        
        //act
        Option<Unit, Exception> result = await appNavigationService.ResetNavigationStack(TestPageForStackReset);
        
        //assert
        page = _window.Page.SomeNotNull().ValueOrFailure();
        Assert.IsTrue(result.HasValue);
        Assert.AreEqual(1, page.Navigation.NavigationStack.Count);
        Assert.AreEqual(TestPageForStackReset, page.Navigation.NavigationStack.First().Title);
    }

    [Test]
    public async Task ResetNavigationStack_DisposesOfModalsThatWerentYetDisposed() {
        //arrange
        ContentPage rootPage = new() { Title = RootPage, BindingContext = new TestViewModel() };
        using var appNavigationService = new AppNavigationService(_container);
        await PerformInitialNavigation(appNavigationService, rootPage);
        _ = await appNavigationService.NavigateTo(TestDisposablePopupPage);
        _ = await appNavigationService.NavigateTo(TestDisposablePopupPage);
        IPopupNavigation popUpNavigation = _container.Resolve<IPopupNavigation>();
        // Both popups and their view models are captured before popping, because the popup stack
        // is empty afterwards and they could not be reached then.
        PopupPage firstPopup = popUpNavigation.PopupStack.First();
        var initialViewModel = (TestViewModel)firstPopup.BindingContext;
        PopupPage lastPopup = popUpNavigation.PopupStack.Last();
        var lastPopupViewModel = (TestViewModel)lastPopup.BindingContext;

        //act
        Option<Unit, Exception> pop = await appNavigationService.PopAllPopups();

        //assert
        Assert.IsTrue(pop.HasValue);
        Assert.IsEmpty(_container.Resolve<IPopupNavigation>().PopupStack);

        // The first popup's view model expects two navigated-to and two navigated-from calls, one
        // more of each than the last popup. This fits it being left and re-entered as the popup
        // above it opens and closes, but it is still destroyed and disposed only once.
        Assert.AreEqual(2, initialViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(2, initialViewModel.NavigatedToCalledCount);
        Assert.AreEqual(1, initialViewModel.DestroyCalledCount);
        Assert.AreEqual(1, initialViewModel.DisposeCalledCount);
        // The page itself, not just its view model, must be disposed exactly once.
        Assert.AreEqual(1, ((DisposablePopupPage)firstPopup).DisposeCalledCount);

        // The top popup is shown once and removed once, so each of its callbacks runs a single
        // time.
        Assert.AreEqual(1, lastPopupViewModel.NavigatedFromCalledCount);
        Assert.AreEqual(1, lastPopupViewModel.NavigatedToCalledCount);
        Assert.AreEqual(1, lastPopupViewModel.DisposeCalledCount);
        Assert.AreEqual(1, ((DisposablePopupPage)lastPopup).DisposeCalledCount);
    }
}
