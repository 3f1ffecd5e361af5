/*
 * Tests that KindleShelfInformationViewModel publishes KindleShelfInformationCloseRequested on the
 * events hub in two cases: when its close command runs, and when the DeviceDetachedInKindleMode
 * connection event is published. SetUp sets up the reactive extensions with an immediate
 * scheduler. The flag is then read right after the act step, with no wait.
 */
using System;
using System.Reactive.Linq;
using static Ralmetra.Events.UiEvents;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.Shelf.KindleInformation;
using NUnit.Framework;

namespace Ralmetra.Tests.Shelf.KindleInformation
{
    [TestFixture]
    public class KindleShelfInformationViewModelTests
    {
        [SetUp]
        public void SetUp()
        {
            // This runs before each test, so the scheduler setup is in place before any
            // subscription is made.
            System.Reactive.Linq.ObservableExtensions.Init(Core.Utils.Client.ImmediateScheduleProvider.Instance, true);
        }
        
        [Test]
        public void CloseCommand_WhenExecuted_PublishesKindleShelfInformationCloseRequestedEvent()
        {
            // Arrange
            var wasEventPublished = false;
            
            // The subscription is made before the act step so the event isn't missed. Take(1)
            // stops it after the first event, and the using disposes it when the test ends.
            using var _ = Core.Utils.Client.EventsHub.EventsStream<KindleShelfInformationCloseRequested>()
                .Take(1)
                .Subscribe(_ => { wasEventPublished = true; });
            
            var viewModel = new KindleShelfInformationViewModel();
            
            // Act
            viewModel.CloseCommand.Execute(null);
            
            // Assert
            Assert.IsTrue(wasEventPublished);
        }
        
        [Test]
        public void WhenDeviceDetachedInKindleModeEventReceived_PublishesKindleShelfInformationCloseRequestedEvent()
        {
            // Arrange
            var wasEventPublished = false;
            
            using var _ = Core.Utils.Client.EventsHub.EventsStream<KindleShelfInformationCloseRequested>()
                .Take(1)
                .Subscribe(_ => { wasEventPublished = true; });
            
            // Act / Arrange
            var viewModel = new KindleShelfInformationViewModel();
            // The view model is created before this publish, so a close request can come only from
            // its reaction to the detach event.
            KindleConnectionEvents.DeviceDetachedInKindleMode.Publish();
            
            // Assert
            Assert.IsTrue(wasEventPublished);
        }
    }
}
