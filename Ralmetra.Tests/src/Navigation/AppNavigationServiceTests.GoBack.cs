/*
 * Tests that AppNavigationService drives page and popup lifecycles correctly when going back, and
 * that app sleep and resume events reach view models below the top of the stack. Each test builds
 * a service over the fixture's shared _container and sets up a root page with
 * PerformInitialNavigation. It then pushes a page or popup with NavigateTo and calls GoBack.
 * Lifecycle call counts on the test view models and pages are checked both before and after the
 * return. Page state is read from _navPage and popup state from the container's IPopupNavigation.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Navigation;
using Ralmetra.Tests.Navigation.TestViewModels;
using Microsoft.Maui.Controls;
using Moq;
using NUnit.Framework;
using Prism.Navigation;
using System.Reactive;
using System.Reactive.Disposables;
using Mopups.Interfaces;
using Mopups.Pages;
using Optional;
using Prism;

namespace Ralmetra.Tests.Navigation
{
    public partial class AppNavigationServiceTests
    {
        /// <summary>
        /// The [Values] attribute on an enum parameter makes NUnit run this test once for every
        /// member of AppEvent.
        /// </summary>
        [Test]
        public async Task Sleep_and_resume_event_propagate_to_all_contained_view_models_in_navigation_stack([Values] EventPublisherHelper.AppEvent eventToPublish)
        {
            // The view model is bound to the root page, and a popup is pushed over it before the
            // event fires. The event therefore has to reach a view model that is no longer on top.
            var viewModel = new ApplicationLifecycleAwareTestViewModel();
            using var navigationService = new AppNavigationService(_container);
            await PerformInitialNavigation(navigationService, new ContentPage {BindingContext = viewModel});

            await navigationService.NavigateTo(TestPopupPage, false, true);

            // GetEvent returns a delegate for the chosen event, and invoking it raises that event.
            EventPublisherHelper.GetEvent(eventToPublish)();

            // Stopping events put the view model to sleep, starting ones resume it.
            var sleeps = eventToPublish is EventPublisherHelper.AppEvent.AppEntersBackground or EventPublisherHelper.AppEvent.MainViewStopped;
            // Expecting exactly 1 means the event must arrive once: a missed delivery and a
            // duplicate delivery both fail.
            Assert.AreEqual(1, sleeps ? viewModel.OnSleepCalledCount : viewModel.OnResumeCalledCount);
        }

        [Test]
        public async Task Go_back_works_as_expected_for_non_popup()
        {
            var firstPage = new ContentPage {Title = "FirstPage", BindingContext = new TestViewModel()};
            using var navigationService = new AppNavigationService(_container);
            await PerformInitialNavigation(navigationService, firstPage);

            await navigationService.NavigateTo(TestPage, false, true);

            // The pushed page and its view model are captured now because GoBack changes
            // CurrentPage. After the return, these references are the only way to read the popped
            // page's counters.
            var testPage = _navPage.CurrentPage;
            var testViewModel = testPage.BindingContext;
            Assert.AreEqual(TestPage, _navPage.CurrentPage.Title);
            Assert.AreEqual(2, _navPage.Navigation.NavigationStack.Count);
            // Pushing a page is expected to notify the page being covered with NavigatedFrom.
            Assert.AreEqual(1, ((TestViewModel) firstPage.BindingContext).NavigatedFromCalledCount);
            Assert.AreEqual(1, ((TestViewModel) testViewModel).NavigatedToCalledCount);

            // GoBack returns an Optional Option, and HasValue is true when the back navigation
            // produced a result.
            var result = await navigationService.GoBack(true);

            Assert.IsTrue(result.HasValue);
            Assert.AreEqual("FirstPage", _navPage.CurrentPage.Title);
            Assert.AreEqual(1, _navPage.Navigation.NavigationStack.Count);
            // The popped page's view model must receive NavigatedFrom, Destroy and Dispose exactly
            // once each. A count of 2 would reveal a double teardown.
            Assert.AreEqual(1, ((TestViewModel) testViewModel).NavigatedFromCalledCount);
            Assert.AreEqual(1, ((TestViewModel) testViewModel).DestroyCalledCount);
            Assert.AreEqual(1, ((TestViewModel) testViewModel).DisposeCalledCount);
            // The page itself is disposed too, separately from its view model.
            Assert.AreEqual(1, ((DisposableContentPage) testPage).DisposeCalledCount);
            Assert.AreEqual(1, ((TestViewModel) firstPage.BindingContext).NavigatedToCalledCount);
        }

        [Test]
        public async Task Go_back_works_as_expected_when_not_using_generics()
        {
            // MainViewTestPage exposes its view model through ViewModelOfCurrentView rather than
            // BindingContext, so its counters are read from that property.
            var mainPage = new MainViewTestPage();
            using var navigationService = new AppNavigationService(_container);
            await PerformInitialNavigation(navigationService, mainPage);

            await navigationService.NavigateTo(TestPage, false, true);

            var testPage = _navPage.CurrentPage;
            var testViewModel = testPage.BindingContext;
            Assert.AreEqual(TestPage, _navPage.CurrentPage.Title);
            Assert.AreEqual(2, _navPage.Navigation.NavigationStack.Count);
            Assert.AreEqual(1, ((ApplicationLifecycleAwareTestViewModel) mainPage.ViewModelOfCurrentView).NavigatedFromCalledCount);
            Assert.AreEqual(1, ((TestViewModel) testViewModel).NavigatedToCalledCount);

            // This call uses the overload that takes NavigationParameters with an empty set. It is
            // expected to give the same lifecycle results as the parameterless call.
            var result = await navigationService.GoBack(new NavigationParameters(), true);

            Assert.IsTrue(result.HasValue);
            // MainViewTestPage here is the expected title string, not the page type.
            Assert.AreEqual(MainViewTestPage, _navPage.CurrentPage.Title);
            Assert.AreEqual(1, _navPage.Navigation.NavigationStack.Count);
            Assert.AreEqual(1, ((TestViewModel) testViewModel).NavigatedFromCalledCount);
            Assert.AreEqual(1, ((TestViewModel) testViewModel).DestroyCalledCount);
            Assert.AreEqual(1, ((TestViewModel) testViewModel).DisposeCalledCount);
            Assert.AreEqual(1, ((DisposableContentPage) testPage).DisposeCalledCount);
            Assert.AreEqual(1, ((ApplicationLifecycleAwareTestViewModel) mainPage.ViewModelOfCurrentView).NavigatedToCalledCount);
        }

        [Test]
        public async Task Popup_is_returned_when_generic_is_constrained()
        {
            var firstPage = new ContentPage
            {
                Title = "FirstPage",
                BindingContext = new TestViewModel()
            };
            using var navigationService = new AppNavigationService(_container);
            await PerformInitialNavigation(navigationService, firstPage);

            await navigationService.NavigateTo(TestDisposablePopupPage, false, true);

            // Popups live in the popup navigation's PopupStack, not in _navPage's navigation
            // stack. LINQ First throws if no popup was shown, so a failed push fails the test
            // here.
            var popup = _container.Resolve<IPopupNavigation>().PopupStack.First();
            var popupViewModel = popup.BindingContext;
            Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
            Assert.AreEqual(1, ((TestViewModel) firstPage.BindingContext).NavigatedFromCalledCount);
            Assert.AreEqual(1, ((TestViewModel) popupViewModel).NavigatedToCalledCount);

            var result = await navigationService.GoBack(true);

            Assert.IsTrue(result.HasValue);
            Assert.AreEqual("FirstPage", _navPage.CurrentPage.Title);
            // The page navigation stack keeps only the root page the whole time, since the popup
            // never entered it.
            Assert.AreEqual(1, _navPage.Navigation.NavigationStack.Count);
            // Going back from a popup removes it from the popup stack rather than popping a page.
            Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
            Assert.AreEqual(1, ((TestViewModel) popupViewModel).NavigatedFromCalledCount);
            Assert.AreEqual(1, ((TestViewModel) popupViewModel).DestroyCalledCount);
            Assert.AreEqual(1, ((TestViewModel) popupViewModel).DisposeCalledCount);
            // The popup page is cast to DisposablePopupPage to confirm the page was disposed as
            // well as its view model.
            Assert.AreEqual(1, ((DisposablePopupPage) popup).DisposeCalledCount);
            Assert.AreEqual(1, ((TestViewModel) firstPage.BindingContext).NavigatedToCalledCount);
        }
        
        /// <summary>
        /// This test is the same popup round trip with a MainViewTestPage root. It does not check
        /// the root's NavigatedFrom count after the push.
        /// </summary>
        [Test]
        public async Task Popup_is_returned_when_using_generics()
        {
            var mainPage = new MainViewTestPage();
            using var navigationService = new AppNavigationService(_container);
            await PerformInitialNavigation(navigationService, mainPage);

            await navigationService.NavigateTo(TestDisposablePopupPage, false, true);

            var popup = _container.Resolve<IPopupNavigation>().PopupStack.First();
            var popupViewModel = popup.BindingContext;
            Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
            Assert.AreEqual(1, ((TestViewModel) popupViewModel).NavigatedToCalledCount);

            var result = await navigationService.GoBack(true);

            Assert.IsTrue(result.HasValue);
            Assert.AreEqual(MainViewTestPage, _navPage.CurrentPage.Title);
            Assert.AreEqual(1, _navPage.Navigation.NavigationStack.Count);
            Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
            Assert.AreEqual(1, ((TestViewModel) popupViewModel).NavigatedFromCalledCount);
            Assert.AreEqual(1, ((TestViewModel) popupViewModel).DestroyCalledCount);
            Assert.AreEqual(1, ((TestViewModel) popupViewModel).DisposeCalledCount);
            Assert.AreEqual(1, ((DisposablePopupPage) popup).DisposeCalledCount);
            // Returning from the popup must give the root's view model exactly one NavigatedTo.
            Assert.AreEqual(1, ((ApplicationLifecycleAwareTestViewModel) mainPage.ViewModelOfCurrentView).NavigatedToCalledCount);
        }
    }
}
