/*
 * Tests how AppNavigationService handles back navigation while popups are open, using the popup
 * stack of the container's IPopupNavigation to check what was removed. Each test runs an initial
 * navigation, pushes popups with NavigateTo, then either waits on WaitToRemoveAllPopups or asks
 * WillHandleBackNavigation. MainViewTestPage is an IViewHost whose current view carries its own
 * view model, and it counts Dispose calls.
 */
using Ralmetra.Navigation;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using NUnit.Framework;

namespace Ralmetra.Tests.Navigation;

public partial class AppNavigationServiceTests
{
    [Test]
    public async Task Move_back_will_hide_opened_popups()
    {
        // Arrange
        var sut = new AppNavigationService(_container);

        await PerformInitialNavigation(sut, new ContentPage());

        // Act
        await sut.NavigateTo(TestPopupPage, false, true);
        await sut.NavigateTo(TestPopupPage, false, true);

        var popupStack = _container
            .Resolve<IPopupNavigation>()
            .PopupStack;

        // Both pushes must have landed on the stack, so the later count shows whether waiting
        // removed any.
        Assert.AreEqual(2, popupStack.Count);

        var cancellationTokenSource = new CancellationTokenSource();

        // Cancels the shared token after about 100 ms, so the wait below ends without any popup
        // being closed.
        var navTask = Task.Run(async () =>
        {
            await Task.Delay(100);
            await cancellationTokenSource.CancelAsync();
        }, cancellationTokenSource.Token);

        var option = await sut.WaitToRemoveAllPopups(cancellationTokenSource.Token);

        await navTask;

        // A cancelled wait gives an empty option, and the two popups are still there.
        Assert.IsFalse(option.HasValue);
        Assert.AreEqual(2, popupStack.Count);
    }

    [Test]
    public async Task Move_back_will_hide_opened_popups_also_when_enforce_closing_current_content_view()
    {
        // Arrange
        var sut = new AppNavigationService(_container);

        await PerformInitialNavigation(sut, new ContentPage());

        // Act
        await sut.NavigateTo(TestPopupPage, false, true);
        await sut.NavigateTo(TestPopupPage, false, true);

        var popupStack = _container
            .Resolve<IPopupNavigation>()
            .PopupStack;

        Assert.AreEqual(2, popupStack.Count);

        // Setting the flag from another thread is what releases the wait below.
        var navTask = Task.Run(() =>
        {
            sut.CloseCurrentContentView = true;
        });

        var option = await sut.WaitToRemoveAllPopups();

        await navTask;

        // Unlike cancellation, the flag yields a value and clears both popups.
        Assert.IsTrue(option.HasValue);
        Assert.AreEqual(0, popupStack.Count);
    }

    [Test]
    public async Task Move_back_will_hide_opened_current_content_view_when_has_no_popups()
    {
        await AssertIfNavigationHandleBackOnCurrentContentView();
    }

    [Test]
    public async Task Move_back_will_hide_one_opened_popup_and_current_content_view()
    {
        await AssertIfNavigationHandleBackOnCurrentContentView(1);
    }

    [Test]
    public async Task Move_back_will_hide_more_opened_popup_and_current_content_view()
    {
        await AssertIfNavigationHandleBackOnCurrentContentView(4);
    }

    /// <summary>
    /// With popupCount 4, four popups are pushed; back must still be reported as handled, and the
    /// count stays 4, so the query itself pops nothing.
    /// </summary>
    private async Task AssertIfNavigationHandleBackOnCurrentContentView(int popupCount = 0)
    {
        // Arrange
        var rootContent = new ContentPage
        {
            Title = RootPage,
            BindingContext = new TestViewModels.TestViewModel()
        };

        using var sut = new AppNavigationService(_container);

        await PerformInitialNavigation(sut, rootContent);

        // Act
        for (var i = 0; i < popupCount; i++)
        {
            await sut.NavigateTo(TestPopupPage, false, true);
        }

        // Assert
        Assert.IsTrue(sut.WillHandleBackNavigation());
        Assert.AreEqual(popupCount, _container.Resolve<IPopupNavigation>().PopupStack.Count);
    }
}

public class MainViewTestPage : ContentPage, IViewHost
{
    readonly View _currentView;

    /// <summary>
    /// Always Some, so a host of this type always reports a current view.
    /// </summary>
    public Optional.Option<View> CurrentView => Optional.Option.Some(_currentView);

    /// <summary>
    /// This is the TestView's ApplicationLifecycleAwareTestViewModel, not the page's own
    /// TestViewModel.
    /// </summary>
    public object ViewModelOfCurrentView => _currentView.BindingContext;

    public int DisposeCalledCount { get; private set; }

    public MainViewTestPage()
    {
        Title = nameof(MainViewTestPage);
        BindingContext = new TestViewModels.TestViewModel();

        _currentView = new TestView();
    }

    /// <summary>
    /// Only counts calls, so tests can check how many times the host was disposed.
    /// </summary>
    public void Dispose() => DisposeCalledCount++;

    public class TestView : View
    {
        protected internal TestView()
        {
            BindingContext = new TestViewModels.ApplicationLifecycleAwareTestViewModel();
        }
    }
}
