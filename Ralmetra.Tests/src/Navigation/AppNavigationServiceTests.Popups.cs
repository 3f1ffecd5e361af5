/*
 * Tests for how AppNavigationService opens and closes popups. Each test builds a service over the
 * shared _container and navigates to an ordinary ContentPage first. It then pushes or closes
 * popups and checks one of three things: the PopupStack of the IPopupNavigation resolved from the
 * same container, the HasValue or error of the ClosePopup result, or events observed on EventsHub.
 */
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Exceptions;
using Ralmetra.Navigation;
using Ralmetra.Tests.TestViewModels;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using NUnit.Framework;

namespace Ralmetra.Tests.Navigation
{
    public partial class AppNavigationServiceTests
    {
        [Test]
        public async Task
            NavigateToPopup_FromAppNavServNotPopUpBox_ShouldAddPopupToStack()
        {
            // Arrange
            using var sut = new AppNavigationService(_container);
            // The popups in this test are pushed on top of this first page.
            await PerformInitialNavigation(sut, new ContentPage());
            
            // Act
            await sut.NavigateTo(TestPopupPage, false, true);
            // Popups are closed by name, so this string must match the page pushed above.
            var result = await sut.ClosePopup("PopupPage");
            
            // Assert
            Assert.IsTrue(result.HasValue);
            // Closing the only popup leaves the shared popup stack empty.
            Assert.AreEqual(0, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        }

        [Test]
        public async Task
            ReplaceTopPopup_WhenNoPopupOnStack_ShouldThrowPopupReplaceError()
        {
            // Arrange
            using var sut = new AppNavigationService(_container);
            await PerformInitialNavigation(sut, new ContentPage());

            // Act
            var result = await sut.ClosePopup("InvalidPopupPage");
            
            // Assert
            Assert.IsFalse(result.HasValue);
            // Match maps the success branch to null and returns the error branch, so the assertion
            // checks the failure's type.
            Assert.IsInstanceOf<PopupNotFoundInStackException>(
                result.Match(_ => null, e => e));
        }
        
        [Test]
        public async Task
            NavigateToTwoDifferentPopups_WhenTwoDifferentNotOnStack_BothShouldBeAdded()
        {
            // Arrange
            using var sut = new AppNavigationService(_container);
            await PerformInitialNavigation(sut, new ContentPage());
            
            // Act
            await sut.NavigateTo(TestPopupPage, false, true);
            // Stack order after these four calls, bottom to top: Popup, Disposable, Popup, Popup.
            await sut.NavigateTo(TestDisposablePopupPage, false, true);
            await sut.NavigateTo(TestPopupPage, false, true);
            await sut.NavigateTo(TestPopupPage, false, true);
            
            // Assert
            Assert.AreEqual(4, _container.Resolve<IPopupNavigation>().PopupStack.Count);
            
            // Closing the second entry is expected to remove it and both popups above it, so 4
            // entries become 1.
            var result = await sut.ClosePopup("DisposablePopupPage");
            Assert.IsTrue(result.HasValue);
            Assert.AreEqual(1, _container.Resolve<IPopupNavigation>().PopupStack.Count);
        }
        
        [Test]
        public async Task
            PopTopPopup_WhenExceptionRaisedInPopup_ShouldReturnNotPopupedAndPublishMessage()
        {
            // Arrange
            using var sut = new AppNavigationService(_container);
            await PerformInitialNavigation(sut, new ContentPage());
            
            var wasEventPublished = false;
            // The subscription is made before the act step so that the error published during
            // ClosePopup is seen. Take(1) ends it after the first event.
            EventsHub.EventsStream<NavigationEvents.Error>().Take(1).Subscribe(_ => wasEventPublished = true);

            // Act
            var result = await sut.ClosePopup(ExceptionTestPage);

            // Assert
            Assert.IsFalse(result.HasValue);
            // A failing close returns no value and also reports the error through EventsHub.
            Assert.IsTrue(wasEventPublished);
        }
        
        [Test]
        [TestCase(EventPublisherHelper.AppEvent.Resume)]
        [TestCase(EventPublisherHelper.AppEvent.UiResume)]
        public async Task
            App_WhenLifeCycleEventsRaised_ShouldCallStackViewModelAppLifeCycleEvents(EventPublisherHelper.AppEvent eventToPublish)
        {
            // Arrange
            var testPage = new ApplicationLifecycleAwareTestViewModel();
            using var sut = new AppNavigationService(_container);
            // The view model is bound to the page under the popup so that lifecycle calls can be
            // counted on it.
            await PerformInitialNavigation(sut, new ContentPage{BindingContext = testPage});
            
            // With a popup on top, the lifecycle event must still reach the page's view model.
            await sut.NavigateTo(TestPopupPage, false, true);
            
            // Act
            EventPublisherHelper.GetEvent(eventToPublish)();

            // Assert
            Assert.AreEqual(1, testPage.OnResumeCalledCount);
        }
    }
}
