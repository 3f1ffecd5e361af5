/*
 * Unit tests that run ConnectKindleViewModel's commands and check its view state, view index,
 * published events and navigation calls. SetUp builds a fresh DryIoc container for each test,
 * applies the app-wide registrations, then registers mocked detector and navigation services so
 * the view model resolves the mocks. Helper methods program the detector as detectable and either
 * attached or not attached. Events are caught by subscribing to EventsHub streams before the
 * command runs, and every assertion follows Execute directly without waiting.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using static Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Kindle.ConnectKindle;
using Moq;
using NUnit.Framework;
using Optional;
using Prism.Navigation;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;

namespace Ralmetra.Tests.Shelf.Kindle
{
    [TestFixture]
    public class ConnectKindleViewModelTests
    {
        [SetUp]
        public void SetUp()
        {
            // This is set up before any view model exists, because each test checks results
            // straight after Execute with no wait.
            Core.Utils.Client.ImmediateScheduleProvider.Instance.Init(true);

            _container = new DryIocAdapter();
            // New mocks per test, so a setup made in one test never carries into the next.
            _kindleDeviceDetector = new Mock<IKindleDeviceDetector>();
            _navigationService = new Mock<IAppNavigationService>();

            ConfigureContainer();
        }

        private void ConfigureContainer()
        {
            IoCContainer.ConfigureContainer(_container);
            // These registrations come after the app-wide configuration. Each factory returns the
            // same mock object on every resolve, so setups a test makes after SetUp still apply.
            _container.RegisterType<IKindleDeviceDetector>(() => _kindleDeviceDetector.Object);
            _container.RegisterType<IAppNavigationService>(() => _navigationService.Object);
        }

        private IContainer _container;
        private Mock<IKindleDeviceDetector> _kindleDeviceDetector;
        private Mock<IAppNavigationService> _navigationService;
           
        /// <summary>
        /// The constructor must reject a null container before anything is resolved from it.
        /// </summary>
        [Test]
        public void Constructor_WhenGivenContainerIsNull_ThrowsArgumentNullException()
            => Assert.Throws<ArgumentNullException>(() => new ConnectKindleViewModel(null!));

        [Test]
        public void ViewState_IsEqualDefault_WhenViewModelIsCreated()
        {
            var sut = new ConnectKindleViewModel(_container);

            Assert.AreEqual(KindleViewState.Default, sut.ViewState);
        }

        /// <summary>
        /// The detector reports it can detect, but no device is attached, so one press should end
        /// in Default with only the error flag set.
        /// </summary>
        [Test]
        public void ButtonClickCommand_ChangesViewStateToErrorState_WhenExecutedFirstTimeAndDeviceCanBeDetectedAndIsNotAttached()
        {
            SetupKindleDeviceDetectorToErrorState();
            var sut = new ConnectKindleViewModel(_container);

            sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.AreEqual(KindleViewState.Default.WithErrorState(true), sut.ViewState);
        }

        [Test]
        public void ButtonClickCommand_ShouldPublishNavigateToPickDirectoryRequested_WhenExecutedFirstTimeAndDeviceIsAttached()
        {
            SetupKindleDeviceDetectorToValidState();
            var navigateToPickDirectoryRequested = false;
            // The subscription starts before the view model is created so the first press's event
            // is not missed. Take(1) ends it after one event, and the using block disposes it
            // before the next test.
            using (EventsHub
                .EventsStream<NavigateToPickDirectoryRequested>()
                .Take(1)
                .Subscribe(_ => { navigateToPickDirectoryRequested = true; }))
            {
                var sut = new ConnectKindleViewModel(_container);

                sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

                Assert.IsTrue(navigateToPickDirectoryRequested);
            }
        }

        [Test]
        public void ButtonClickCommand_ChangesViewStatesInValidOrder_WhenExecutedFirstTimeDeviceIsNotAttached()
        {
            SetupKindleDeviceDetectorToErrorState();
            var sut = new ConnectKindleViewModel(_container);

            // The first entry is the Default state, because the subscription is made before
            // Execute with true passed to ObserveForChange. The progress state follows, then the
            // error state.
            var viewStates = new List<KindleViewState>();
            using (CreateStepChangeSubscription(sut, (action) => viewStates.Add(action)))
            {
                sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

                Assert.That(viewStates, Is.EquivalentTo(new[]
                {
                    KindleViewState.Default,
                    KindleViewState.Default.WithProgressState(true),
                    KindleViewState.Default.WithErrorState(true)
                }));
            }
        }

        [Test]
        public void ButtonClickCommand_ChangesViewStatesInValidOrder_WhenExecutedFirstTimeDeviceIsAttached()
        {
            SetupKindleDeviceDetectorToValidState();
            var sut = new ConnectKindleViewModel(_container);

            var viewStates = new List<KindleViewState>();
            using (CreateStepChangeSubscription(sut, (action) => viewStates.Add(action)))
            {
                sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

                // When the device is attached, the progress flag is set and then cleared, so the
                // last state equals the first.
                Assert.That(viewStates, Is.EquivalentTo(new[]
                {
                    KindleViewState.Default,
                    KindleViewState.Default.WithProgressState(true),
                    KindleViewState.Default
                }));
            }
        }

        [Test]
        public void ButtonClickCommand_ChangesViewIndexToOne_WhenErrorOccured()
        {
            SetupKindleDeviceDetectorToErrorState();
            var sut = new ConnectKindleViewModel(_container);

            sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

            // An error moves the view to index 1.
            Assert.AreEqual(1, sut.ViewIndex);
        }

        [Test]
        public void ButtonClickCommand_DoesNotChangeViewIndex_WhenNoErrorOccured()
        {
            SetupKindleDeviceDetectorToValidState();
            var sut = new ConnectKindleViewModel(_container);
            // The index is captured before the press because this test only checks that it stays
            // the same, not what its value is.
            var expectedViewIndex = sut.ViewIndex;

            sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.AreEqual(expectedViewIndex, sut.ViewIndex);
        }

        [Test]
        public void ShowInstructionsCommand_NavigatesToBrowserViewBottom()
        {
            // NavigateTo must return an observable. Observable.Return of Some(Unit) gives one
            // successful result, so the command can complete.
            _navigationService
                .Setup(x => x.NavigateTo(
                        "BrowserViewBottom",
                        It.IsAny<INavigationParameters>(),
                        It.IsAny<bool>(),
                        It.IsAny<bool>()))
                .Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));

            var sut = new ConnectKindleViewModel(_container);

            sut.ShowInstructionsCommand.Execute(CreateEmptyActionButtonInfo());

            // This matches only the exact route string and expects exactly one call for one
            // Execute.
            _navigationService.Verify(
                x => x.NavigateTo(
                    "BrowserViewBottom",
                    It.IsAny<INavigationParameters>(),
                    It.IsAny<bool>(),
                    It.IsAny<bool>()),
                Times.Once);
        }

        [Test]
        public void ButtonClickCommand_PublishCreatorErrorOccured_WhenErrorOccured()
        {
            SetupKindleDeviceDetectorToErrorState();
            var eventWasPublished = false;
            using (EventsHub
                .EventsStream<CreatorErrorOccured>()
                .Take(1)
                .Subscribe(_ =>
                {
                    eventWasPublished = true;
                }))
            {
                var sut = new ConnectKindleViewModel(_container);

                sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

                // Assert.Multiple reports both failures together instead of stopping at the first.
                Assert.Multiple(() =>
                {
                    Assert.IsTrue(eventWasPublished);
                    Assert.AreEqual(1, sut.ViewIndex);
                });
            }
        }

        /// <summary>
        /// Each change notification is mapped to a fresh read of sut.ViewState because the emitted
        /// value itself is not used.
        /// </summary>
        private static IDisposable CreateStepChangeSubscription(ConnectKindleViewModel sut, Action<KindleViewState> action)
            => sut.ObserveForChange(x => x.ViewState, true)
                .Select(_ => sut.ViewState)
                .Subscribe(action);

        /// <summary>
        /// Stands in for the command parameter. PublishClickedEvent is set up as a call that does
        /// nothing, so invoking it has no effect.
        /// </summary>
        private static IActionButtonInfo CreateEmptyActionButtonInfo()
        {
            var info = new Mock<IActionButtonInfo>();
            info.Setup(x => x.PublishClickedEvent());
            return info.Object;
        }

        /// <summary>
        /// In these tests, "error state" means the device can be detected but IsDeviceAttached
        /// returns false.
        /// </summary>
        private void SetupKindleDeviceDetectorToErrorState()
        {
            _kindleDeviceDetector.SetupGet(x => x.CanDetect).Returns(true);
            _kindleDeviceDetector.Setup(x => x.IsDeviceAttached()).Returns(false);
        }

        /// <summary>
        /// Both the detection check and the attachment check succeed, which the tests treat as a
        /// connected device.
        /// </summary>
        private void SetupKindleDeviceDetectorToValidState()
        {
            _kindleDeviceDetector.SetupGet(x => x.CanDetect).Returns(true);
            _kindleDeviceDetector.Setup(x => x.IsDeviceAttached()).Returns(true);
        }
    }
}
