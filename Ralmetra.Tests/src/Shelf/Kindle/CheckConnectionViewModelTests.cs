/*
 * Tests for CheckConnectionViewModel, which is driven two ways: by
 * KindleEvents.CheckConnectionRequested published on the event hub, or by a direct SetupForRetry
 * call, and then by RetryCommand. Each test builds a fresh DryIoc container in SetUp, with
 * IConnectivity bound to a strict Moq mock so the test decides whether a connection exists. A test
 * subscribes to one retry event type before creating the view model, then publishes or calls
 * SetupForRetry, then executes the command. Assertions follow directly with no waiting, so the
 * tests depend on publishing and command execution finishing synchronously.
 */
using System;
using System.Linq.Expressions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Events.Shelf;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Kindle.CheckConnection;
using Moq;
using NUnit.Framework;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Tests.Shelf.Kindle
{
    [TestFixture]
    public class CheckConnectionViewModelTests
    {
        private IContainer _container;

        /// <summary>
        /// Fixed serial number shared by every test that builds a KindleDeviceInfo; its value is
        /// only test data.
        /// </summary>
        private readonly KindleDeviceSerialNumber _serialNumber = KindleDeviceSerialNumber.Create("G000K90572750E9K");

        /// <summary>
        /// Recreated in each SetUp, so IsConnected setups never leak from one test into the next.
        /// </summary>
        private Mock<IConnectivity> _connectivity;

        [SetUp]
        public void SetUp()
        {
            // Runs before any view model exists in the test, ahead of container setup.
            ImmediateScheduleProvider.Instance.Init();
            // Strict behaviour makes any read of IsConnected that a test has not configured throw.
            // The message tests never configure it, so they pass only while handling
            // CheckConnectionRequested and constructing the view model leave IsConnected unread.
            _connectivity = new Mock<IConnectivity>(MockBehavior.Strict);
            ConfigureContainer();
        }

        private void ConfigureContainer()
        {
            // A new container per test keeps registrations and resolved instances from crossing
            // tests.
            _container = new DryIocAdapter();
            IoCContainer.ConfigureContainer(_container);
            // The application's own registrations come first, then IConnectivity is registered.
            // The factory lambda reads the _connectivity field when it runs, so it returns the
            // mock built in this test's SetUp.
            _container.RegisterType<IConnectivity>(() => _connectivity.Object);
        }

        [TearDown]
        public void TearDown()
        {
            // Pairs with the container created in each SetUp.
            _container.Dispose();
        }

        [Test]
        public void Ctor_WhenGivenContainerIsNull_ThrowsArgumentNullException()
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            Assert.Throws<ArgumentNullException>(() => new CheckConnectionViewModel(null));
        }

        #region RetryCommand tests

        #region Check connection requested for any action before retry command executed.

        [Test]
        public void RetryCommand_WhenNetworkConnectionIsNotAvailable_ShouldNotPublishRetryActivateDeviceEvent()
        {
            var wasPublished = false;
            // With no connection, none of the retry events may be published, whatever action was
            // requested.
            _connectivity.SetupGet(x => x.IsConnected).Returns(false);

            // Subscribing before the view model is created and before anything is published
            // ensures no event of this type can be missed.
            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryActivateDevice>(() => wasPublished = true);
            using var sut = new CheckConnectionViewModel(_container);

            // Published on the shared static event hub; the view model receives it because it is
            // alive and subscribed at this point.
            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.ActivateDevice);

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsFalse(wasPublished);
        }

        [Test]
        public void RetryCommand_WhenNetworkConnectionIsNotAvailable_ShouldNotPublishRetryRecycleDeviceEvent()
        {
            var wasPublished = false;
            _connectivity.SetupGet(x => x.IsConnected).Returns(false);

            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryRecycleDevice>(() => wasPublished = true);
            using var sut = new CheckConnectionViewModel(_container);

            // The requested action is ActivateDevice, so this event would not be expected even
            // with a connection; the test checks only that nothing is published.
            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.ActivateDevice);

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsFalse(wasPublished);
        }

        [Test]
        public void RetryCommand_WhenNetworkConnectionIsNotAvailable_ShouldNotPublishRetryRefreshUnlimitedStateEvent()
        {
            var wasPublished = false;
            _connectivity.SetupGet(x => x.IsConnected).Returns(false);

            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryRefreshUnlimitedState>(() => wasPublished = true);
            using var sut = new CheckConnectionViewModel(_container);

            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.ActivateDevice);

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsFalse(wasPublished);
        }

        [TestCase(false)]
        [TestCase(true)]
        public void RetryCommand_WhenThereIsNetworkConnectionOrNot_ShouldSetShowProgressOnViewStateToFalse(bool hasConnection)
        {
            // Both cases run with no CheckConnectionRequested published first, so no action is set
            // and only the progress flag is checked.
            _connectivity.SetupGet(x => x.IsConnected).Returns(hasConnection);

            using var sut = new CheckConnectionViewModel(_container);

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            // ShowProgress must end false whether or not the connection check passed.
            Assert.IsFalse(sut.ViewState.ShowProgress);
        }

        #endregion

        #region Check connection requested ignoring arguments before retry command execute for action - Activate device.

        [Test]
        public void RetryCommand_WhenCheckConnectionRequestedForActivateDeviceWithoutKindleConfigWasPublished_ShouldThrowAnException()
        {
            _connectivity.Setup(x => x.IsConnected).Returns(true);

            using var sut = new CheckConnectionViewModel(_container);

            // ActivateDevice is requested without a KindleDeviceInfo argument, so the view model
            // holds no device info.
            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.ActivateDevice);

            // With a connection present, the retry reaches the missing device info. The Optional
            // library throws this exception when a value is read from an empty option, and the
            // exception escapes Execute.
            Assert.Throws<Optional.Unsafe.OptionValueMissingException>(() =>
                sut.RetryCommand.Execute(CreateEmptyActionButtonInfo()));
        }

        [Test]
        public void RetryCommand_WhenCheckConnectionRequestedForActivateDeviceWasPublished_ShouldPublishRetryActivateDeviceEvent()
        {
            var wasPublished = false;
            _connectivity.Setup(x => x.IsConnected)
                .Returns(true);

            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryActivateDevice>(() => wasPublished = true);
            using var sut = new CheckConnectionViewModel(_container);

            // Unlike the test above, device info is supplied, so the ActivateDevice retry can
            // complete and publish its event.
            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.ActivateDevice, new KindleDeviceInfo(_serialNumber, path: "path"));

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void RetryCommand_WhenCheckConnectionRequestedForActivateDeviceWasPublished_ShouldPublishRetryRecycleDeviceEvent()
        {
            var wasPublished = false;
            _connectivity.Setup(x => x.IsConnected)
                .Returns(true);

            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryRecycleDevice>(() => wasPublished = true);
            using var sut = new CheckConnectionViewModel(_container);

            // No device info is passed here, yet the retry event is still expected, so recycling
            // does not need device info to be published.
            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.RecycleDevice);

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void RetryCommand_WhenCheckConnectionRequestedForActivateDeviceWasPublished_ShouldPublishRetryRefreshUnlimitedStateEvent()
        {
            var wasPublished = false;
            _connectivity.Setup(x => x.IsConnected)
                .Returns(true);

            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryRefreshUnlimitedState>(() => wasPublished = true);
            using var sut = new CheckConnectionViewModel(_container);

            // Refreshing the unlimited state is requested without device info as well.
            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.RefreshUnlimitedState);

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsTrue(wasPublished);
        }

        #endregion

        #region Check connection requested for arguments before retry command execute for action - Activate device.

        [Test]
        public void CheckConnectionRequested_ShouldSetMessage_WhenWasPublishedWithCustomMessage()
        {
            using var sut = new CheckConnectionViewModel(_container);

            // A non-null message argument replaces the view model's Message.
            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.RecycleDevice, new KindleDeviceInfo(_serialNumber, path: "path"), message: "test");

            Assert.AreEqual("test", sut.Message);
        }

        [Test]
        public void CheckConnectionRequested_ShouldNotSetMessage_WhenWasPublishedWithoutCustomMessage()
        {
            using var sut = new CheckConnectionViewModel(_container);
            // The initial message is captured so the test can show that publishing without a
            // message leaves it unchanged.
            var oldMessage = sut.Message;

            KindleEvents.CheckConnectionRequested.Publish(NetworkRestoredKindleAction.RecycleDevice, new KindleDeviceInfo(_serialNumber, path: "path"));

            Assert.AreEqual(oldMessage, sut.Message);
        }

        #endregion

        #region Check connection requested and SetupForRetry before retry command execute for any action.

        [Test]
        public void SetupForRetry_ShouldThrowArgumentNullException_WhenKindleDeviceInfoIsNull()
        {
            // The cast gives var a type, so the call below passes a typed null for the device
            // info.
            var kindleDeviceInfo = (KindleDeviceInfo)null;
            // SetupForRetry must reject null device info with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new CheckConnectionViewModel(_container)
                .SetupForRetry(NetworkRestoredKindleAction.ActivateDevice, kindleDeviceInfo));
        }

        [Test]
        public void RetryCommand_ShouldPublishRetryActivateDeviceEvent_WhenSetupForRetryWasCalledWithActivateDeviceAction()
        {
            var wasPublished = false;
            _connectivity.Setup(x => x.IsConnected)
                .Returns(true);

            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryActivateDevice>(() => wasPublished = true);
            var sut = new CheckConnectionViewModel(_container);
            // SetupForRetry sets the action and device info directly, with no
            // CheckConnectionRequested published.
            sut.SetupForRetry(NetworkRestoredKindleAction.ActivateDevice, new KindleDeviceInfo(_serialNumber, path: "path"));

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void RetryCommand_ShouldPublishRetryRecycleDeviceEvent_WhenSetupForRetryWasCalledWithRecycleDevice()
        {
            var wasPublished = false;
            _connectivity.Setup(x => x.IsConnected)
                .Returns(true);

            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryRecycleDevice>(() => wasPublished = true);
            var sut = new CheckConnectionViewModel(_container);
            sut.SetupForRetry(NetworkRestoredKindleAction.RecycleDevice, new KindleDeviceInfo(_serialNumber, path: "path"));

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void RetryCommand_ShouldPublishRetryRefreshUnlimitedStateEvent_WhenSetupForRetryWasCalledWithARefreshUnlimitedState()
        {
            var wasPublished = false;
            _connectivity.Setup(x => x.IsConnected)
                .Returns(true);

            using var connectionEventsSubscription = CreateEventFiredSubscription<KindleEvents.RetryRefreshUnlimitedState>(() => wasPublished = true);
            var sut = new CheckConnectionViewModel(_container);
            sut.SetupForRetry(NetworkRestoredKindleAction.RefreshUnlimitedState, new KindleDeviceInfo(_serialNumber, path: "path"));

            sut.RetryCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsTrue(wasPublished);
        }


        /// <summary>
        /// Take(1) completes the subscription after the first matching event, so the action runs at
        /// most once. The returned handle lets the caller's using block end the subscription when
        /// no event arrives.
        /// </summary>
        private static IDisposable CreateEventFiredSubscription<TEvent>(Action action)
        {
            // ReSharper disable once AccessToDisposedClosure
            return EventsHub.EventsStream<TEvent>().Take(1).Subscribe(_ => action());
        }

        #endregion

        /// <summary>
        /// Only PublishClickedEvent is configured on this strict mock. If RetryCommand touched any
        /// other member of the button info, that call would throw and fail the test.
        /// </summary>
        private static IActionButtonInfo CreateEmptyActionButtonInfo()
        {
            var buttonInfoMock = new Mock<IActionButtonInfo>(MockBehavior.Strict);
            buttonInfoMock.Setup(x => x.PublishClickedEvent());
            return buttonInfoMock.Object;
        }

        #endregion
    }
}
