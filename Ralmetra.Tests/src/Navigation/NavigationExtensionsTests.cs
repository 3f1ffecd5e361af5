/*
 * NUnit tests for the static NavigationExtensions helpers OnNavigatingFrom, OnNavigatingTo,
 * ClearPage and OnDestroy. Each helper is checked three ways: a null argument must raise
 * ArgumentNullException, Moq verifies calls on a page's BindingContext, and call counters are read
 * from the test view models of MainViewTestPage or a TestNavigationPage stack. The bool third
 * argument of the navigating helpers is varied to show which view models get lifecycle calls. All
 * mocks are rebuilt in SetUp, so no test depends on another test's state.
 */
using System;
using Ralmetra.Extensions;
using Microsoft.Maui.Controls;
using Moq;
using NUnit.Framework;
using Prism.Navigation;
using TestViewModels;

namespace Ralmetra.Tests.Navigation;

[TestFixture]
public class NavigationExtensionsTests
{
    /// <summary>
    /// Assigned in SetUp before every test; null! only silences the nullable warning until then.
    /// </summary>
    Mock<INavigationParameters> _mockNavigationParameters = null!;

    Mock<INavigationAware> _mockNavigationAware = null!;

    Mock<IDestructible> _mockDestructible = null!;

    Mock<IDisposable> _mockDisposable = null!;

    [SetUp]
    public void SetUp()
    {
        // A fresh mock per test keeps Times.Once and Times.Never counts from picking up calls made
        // in earlier tests.
        _mockNavigationParameters = new Mock<INavigationParameters> { };

        _mockNavigationAware = new Mock<INavigationAware> { };

        _mockDestructible = new Mock<IDestructible> { };

        _mockDisposable = new Mock<IDisposable> { };
    }

    [Test]
    public void OnNavigatingFrom_ThrowsANE_WhenCurrentPageIsNull()
    {
        // A null page must be rejected up front rather than failing later inside the helper.
        Assert.Throws<ArgumentNullException>(() =>
            NavigationExtensions.OnNavigatingFrom(null!, _mockNavigationParameters.Object, false));
    }

    [Test]
    public void OnNavigatingFrom_ThrowsANE_WhenNavigationParametersAreNull()
    {
        var page = new ContentPage { };

        Assert.Throws<ArgumentNullException>(() =>
            NavigationExtensions.OnNavigatingFrom(page, null!, false));
    }

    [Test]
    public void OnNavigatingFrom_CallsOnNavigatedFrom_WhenBindingContextImplementsINavigationAware()
    {
        // The mock is reachable only as the page's BindingContext, so the helper must find the
        // INavigationAware view model through that property.
        var page = new ContentPage { BindingContext = _mockNavigationAware.Object };

        // Moq matches this argument by equality with the same parameters instance, so the helper
        // must pass the caller's parameters through unchanged.
        _mockNavigationAware.Setup(nav =>
            nav.OnNavigatedFrom(_mockNavigationParameters.Object)).Verifiable();

        NavigationExtensions.OnNavigatingFrom(page, _mockNavigationParameters.Object, false);

        _mockNavigationAware.Verify(nav =>
            nav.OnNavigatedFrom(_mockNavigationParameters.Object), Times.Once);
    }

    [Test]
    public void OnNavigatingFrom_DoesNotCallsOnNavigatedFrom_WhenBindingContextDoesNotImplementINavigationAware()
    {
        _mockNavigationAware.Verify(nav =>
            nav.OnNavigatedFrom(_mockNavigationParameters.Object), Times.Never);
    }

    [Test]
    public void OnNavigatingFrom_CallsOnNavigatedFromOnCurrentView_WhenPopupNavigationIsTrueAndCurrentPageIsMainView()
    {
        // MainViewTestPage carries two view models: its BindingContext, read as TestViewModel, and
        // ViewModelOfCurrentView, read as ApplicationLifecycleAwareTestViewModel; both counters
        // are checked.
        var mainViewPage = new MainViewTestPage();

        NavigationExtensions.OnNavigatingFrom(mainViewPage, _mockNavigationParameters.Object, true);

        // With the flag true, each of the two view models must see exactly one OnNavigatedFrom, so
        // neither is skipped and neither is called twice.
        var expected = 1;

        var actual = ((ApplicationLifecycleAwareTestViewModel)mainViewPage.ViewModelOfCurrentView).NavigatedFromCalledCount;

        var bindingContextActual = ((TestViewModel)mainViewPage.BindingContext).NavigatedFromCalledCount;

        Assert.AreEqual(expected, actual);

        Assert.AreEqual(expected, bindingContextActual);
    }

    [Test]
    public void OnNavigatingFrom_CallsOnNavigatedFromOnCurrentView_WhenIsPopupNavigationIsFalseAndCurrentPageIsMainView()
    {
        var mainViewPage = new MainViewTestPage();

        // The flag is false here, yet the expectation stays at one for both view models, so
        // leaving a page notifies its current view either way.
        NavigationExtensions.OnNavigatingFrom(mainViewPage, _mockNavigationParameters.Object, false);

        var expected = 1;

        var actual = ((ApplicationLifecycleAwareTestViewModel)mainViewPage.ViewModelOfCurrentView).NavigatedFromCalledCount;

        var bindingContextActual = ((TestViewModel)mainViewPage.BindingContext).NavigatedFromCalledCount;

        Assert.AreEqual(expected, actual);

        Assert.AreEqual(expected, bindingContextActual);
    }

    [Test]
    public void OnNavigatingFrom_CallsOnBecomeInactive_WhenIsPopupNavigationIsFalseAndCurrentPageIsMainView()
    {
        var mainViewPage = new MainViewTestPage();

        NavigationExtensions.OnNavigatingFrom(mainViewPage, _mockNavigationParameters.Object, false);

        var expected = 1;

        // Only the current view's view model is checked for OnBecomeInactive, and it must be
        // called exactly once.
        var actual = ((ApplicationLifecycleAwareTestViewModel)mainViewPage.ViewModelOfCurrentView).OnBecomeInactiveCalledCount;

        Assert.AreEqual(expected, actual);
    }

    [Test]
    public void OnNavigatingTo_ThrowsANE_WhenTargetIsNull()
    {
        Assert.Throws<ArgumentNullException>(() =>
            NavigationExtensions.OnNavigatingTo(null!, _mockNavigationParameters.Object, false));
    }

    [Test]
    public void OnNavigatingTo_ThrowsANE_WhenNavigationParametersAreNull()
    {
        // A real page is passed so that the null parameters argument alone triggers the exception.
        var page = new ContentPage { };

        Assert.Throws<ArgumentNullException>(() =>
            NavigationExtensions.OnNavigatingTo(page, null!, false));
    }

    [Test]
    public void OnNavigatingTo_CallsOnNavigatedTo_WhenBindingContextImplementsINavigationAware()
    {
        var page = new ContentPage { BindingContext = _mockNavigationAware.Object };

        _mockNavigationAware.Setup(nav =>
            nav.OnNavigatedTo(_mockNavigationParameters.Object)).Verifiable();

        NavigationExtensions.OnNavigatingTo(page, _mockNavigationParameters.Object, false);

        _mockNavigationAware.Verify(nav =>
            nav.OnNavigatedTo(_mockNavigationParameters.Object), Times.Once);
    }

    [Test]
    public void OnNavigatingTo_DoesNotCallsOnNavigatedTo_WhenBindingContextDoesNotImplementINavigationAware()
    {
        _mockNavigationAware.Verify(nav =>
            nav.OnNavigatedTo(_mockNavigationParameters.Object), Times.Never);
    }

    [Test]
    public void OnNavigatingTo_CallsOnNavigatedToOnCurrentView_WhenCheckViewHostIsTrueAndCurrentPageIsMainView()
    {
        var mainViewPage = new MainViewTestPage();

        // Going to the page with the flag true must notify the current view's view model as well
        // as the page's BindingContext.
        NavigationExtensions.OnNavigatingTo(mainViewPage, _mockNavigationParameters.Object, true);

        var expected = 1;

        var actual = ((ApplicationLifecycleAwareTestViewModel)mainViewPage.ViewModelOfCurrentView).NavigatedToCalledCount;

        var bindingContextActual = ((TestViewModel)mainViewPage.BindingContext).NavigatedToCalledCount;

        Assert.AreEqual(expected, actual);
        Assert.AreEqual(expected, bindingContextActual);
    }

    [Test]
    public void OnNavigatingTo_DoesNotCallOnNavigatedToOnCurrentView_WhenCheckViewHostIsFalseAndCurrentPageIsMainView()
    {
        var mainViewPage = new MainViewTestPage();

        NavigationExtensions.OnNavigatingTo(mainViewPage, _mockNavigationParameters.Object, false);

        // Unlike OnNavigatingFrom, a false flag must stop the call at the page: the current view's
        // count stays 0 while the BindingContext still gets 1.
        var expected = 0;

        var actual = ((ApplicationLifecycleAwareTestViewModel)mainViewPage.ViewModelOfCurrentView).NavigatedToCalledCount;

        var bindingContextExpected = 1;

        var bindingContextActual = ((TestViewModel)mainViewPage.BindingContext).NavigatedToCalledCount;

        Assert.AreEqual(expected, actual);
        Assert.AreEqual(bindingContextExpected, bindingContextActual);
    }

    [Test]
    public void OnNavigatingTo_CallsOnBecomeActiveOnCurrentView_WhenCheckViewHostIsTrueAndCurrentPageIsMainView()
    {
        var mainViewPage = new MainViewTestPage();

        NavigationExtensions.OnNavigatingTo(mainViewPage, _mockNavigationParameters.Object, true);

        var expected = 1;

        // OnBecomeActive is expected once on the current view's view model when the flag is true.
        var actual = ((ApplicationLifecycleAwareTestViewModel)mainViewPage.ViewModelOfCurrentView).OnBecomeActiveCalledCount;

        Assert.AreEqual(expected, actual);
    }

    [Test]
    public void ClearPage_ThrowsANE_WhenPageIsNull()
    {
        Assert.Throws<ArgumentNullException>(() => NavigationExtensions.ClearPage(null!, _mockNavigationParameters.Object));
    }

    [Test]
    public void ClearPage_ThrowsANE_WhenNavigationParametersAreNull()
    {
        // A real navigation page with a root is used, so only the null parameters argument can
        // cause the exception.
        var page = new TestNavigationPage(new ContentPage { });

        Assert.Throws<ArgumentNullException>(() => NavigationExtensions.ClearPage(page, null!));
    }

    [Test]
    public void ClearPage_ClearsNavigationStack_WhenPageIsNavigationPage()
    {
        var rootViewPage = new ContentPage
        {
            Title = "RootPage",
            BindingContext = new TestViewModel { }
        };

        var navigationPage = new TestNavigationPage(rootViewPage);

        var secondViewPage = new ContentPage
        {
            Title = "SecondPage",
            BindingContext = new TestViewModel { }
        };

        // Wait blocks until the push finishes, so the stack holds both pages before ClearPage
        // runs.
        navigationPage.PushAsync(secondViewPage).Wait();

        var rootViewViewModel = (TestViewModel)rootViewPage.BindingContext;

        var secondViewViewModel = (TestViewModel)secondViewPage.BindingContext;

        // ClearPage is expected to reach every page on the stack, the root included, and destroy
        // each view model once.
        NavigationExtensions.ClearPage(navigationPage, _mockNavigationParameters.Object);

        Assert.AreEqual(1, rootViewViewModel.DestroyCalledCount);

        Assert.AreEqual(1, secondViewViewModel.DestroyCalledCount);
    }

    [Test]
    public void OnDestroy_ThrowsANE_WhenPageIsNull()
    {
        Assert.Throws<ArgumentNullException>(() => NavigationExtensions.OnDestroy(null!));
    }

    [Test]
    public void OnDestroy_CallsDestroy_WhenBindingContextImplementsIDestructible()
    {
        var page = new ContentPage { BindingContext = _mockDestructible.Object };

        // Verifiable only marks the setup; the explicit Verify below enforces the call count.
        _mockDestructible.Setup(d => d.Destroy()).Verifiable();

        NavigationExtensions.OnDestroy(page);

        _mockDestructible.Verify(d => d.Destroy(), Times.Once);
    }

    [Test]
    public void OnDestroy_CallsDispose_WhenBindingContextImplementsIDisposable()
    {
        var page = new ContentPage { BindingContext = _mockDisposable.Object };

        _mockDisposable.Setup(d => d.Dispose()).Verifiable();

        NavigationExtensions.OnDestroy(page);

        _mockDisposable.Verify(d => d.Dispose(), Times.Once);
    }

    [Test]
    public void OnDestroy_SetsBindingContextToNull_WhenCalled()
    {
        // A plain object implements neither IDestructible nor IDisposable, yet OnDestroy must
        // still clear the binding context.
        var page = new ContentPage
        {
            BindingContext = new object { }
        };

        NavigationExtensions.OnDestroy(page);

        Assert.IsNull(page.BindingContext);
    }

    [Test]
    public void OnDestroy_CallsDispose_WhenPageImplementsIDisposable()
    {
        var mainViewPage = new MainViewTestPage();

        // Here the page itself, not its binding context, is disposable, and MainViewTestPage
        // counts the Dispose calls it receives.
        NavigationExtensions.OnDestroy(mainViewPage);

        Assert.AreEqual(1, mainViewPage.DisposeCalledCount);
    }

    [Test]
    public void OnDestroy_DoesNotCallDestroyOrDispose_WhenBindingContextDoesNotImplementIDestructibleOrIDisposable()
    {
        // The plain object binding context implements neither lifecycle interface.
        var page = new ContentPage
        {
            BindingContext = new object { }
        };

        NavigationExtensions.OnDestroy(page);

        _mockDisposable.Verify(d => d.Dispose(), Times.Never);

        _mockDestructible.Verify(d => d.Destroy(), Times.Never);
    }
}
