/*
 * Exercises SleepModeService, which is built from a DryIoc container filled with Moq mocks of its
 * dependencies, by publishing events on the shared EventsHub and reading what the service emits on
 * SleepModeNotificationStream. The constructor passes the immediate schedule provider to
 * ObservableExtensions.Init and registers the mocks once. Before each test, SetUp makes the
 * settings lookup return thirty minutes and creates a fresh service; afterwards, TearDown resets
 * the mocks and disposes that service. The tests publish first, then subscribe with Take(1) and
 * assert inside the callback, so they rely on the stream giving a new subscriber its current value
 * at the moment it subscribes.
 */
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.AudioPlayer.Events;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.UI;
using Ralmetra.Player;
using Moq;
using NUnit.Framework;
using System;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Player
{
    [TestFixture]
    public class SleepModeServiceTests
    {
        /// <summary>
        /// Thirty minutes is what the mocked settings lookup returns, so it is the sleep time a new
        /// service starts with.
        /// </summary>
        private readonly TimeSpan _defaultTimeToSleep = TimeSpan.FromMinutes(30);
        /// <summary>
        /// These mocks are created once per fixture instance and shared by all tests; TearDown
        /// resets them so setups from one test do not carry into the next.
        /// </summary>
        private readonly Mock<IRealmFactory> _realmFactory;
        private readonly Mock<IRalmetraPlaybackService> _playbackService;
        private readonly Mock<IDialogService> _dialogService;
        private readonly Mock<INativeNavigationService> _nativeNavigationService;
        private readonly Mock<IOnBoardingService> _onBoardingService;

        /// <summary>
        /// The container is configured once in the constructor and keeps the mock registrations for
        /// every test; it is passed to each new SleepModeService.
        /// </summary>
        private readonly IContainer _container;

        private ISleepModeService _service;
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        public SleepModeServiceTests()
        {
            // The observable extensions are initialised with the schedule provider before any mock
            // or service exists.
            System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);

            _realmFactory = new Mock<IRealmFactory>(MockBehavior.Default);
            _playbackService = new Mock<IRalmetraPlaybackService>(MockBehavior.Default);
            _dialogService = new Mock<IDialogService>(MockBehavior.Default);
            _nativeNavigationService = new Mock<INativeNavigationService>(MockBehavior.Default);
            _onBoardingService = new Mock<IOnBoardingService>(MockBehavior.Default);

            _container = new DryIocAdapter();
            // ConfigureContainer is given the adapter before the mock registrations are added to
            // it.
            IoCContainer.ConfigureContainer(_container);

            // Each registration is a factory returning the Object of a mock held in a field, so a
            // setup made later on that mock affects what the service receives.
            _container.RegisterType<IRealmFactory>(() => _realmFactory.Object);
            _container.RegisterType<IRalmetraPlaybackService>(() => _playbackService.Object);
            _container.RegisterType<IDialogService>(() => _dialogService.Object);
            _container.RegisterType<INativeNavigationService>(() => _nativeNavigationService.Object);
            _container.RegisterType<IOnBoardingService>(() => _onBoardingService.Object);
        }

        [SetUp]
        public void SetUp()
        {
            // The setup matches any settings function returning a TimeSpan, so whatever setting
            // the service reads through UseRepository comes back as thirty minutes. It is repeated
            // before every construction because the Reset in TearDown removes it.
            _realmFactory.Setup(x => x.UseRepository(It.IsAny<Func<ISettingsRepository, TimeSpan>>())).Returns(_defaultTimeToSleep);
            // A new service per test keeps stream state, such as an earlier countdown, from
            // carrying over.
            _service = new SleepModeService(_container);
        }


        [TearDown]
        public void TearDown()
        {
            _realmFactory.Reset();
            _playbackService.Reset();
            _dialogService.Reset();
            _onBoardingService.Reset();

            // The service is disposed after each test because SetUp replaces it with a new one,
            // while the EventsHub it listens on is shared by all tests.
            _service.Dispose();
        }

        [Test]
        public void Stream_Should_Publish_Expected_Value_When_StartCountdownRequest_Has_Occurred()
        {
            // Arrange
            var time = _defaultTimeToSleep.Subtract(TimeSpan.FromMinutes(5));
            // The expected notification is counting-in-progress with 0 as its first argument and
            // the requested 25 minutes left.
            var expectedValue = SleepModeNotification.CountingInProgress(0, time);
            // For this case, playback is mocked as not playing when the countdown request arrives.
            _playbackService.Setup(x => x.IsPlaying()).Returns(false);

            // Act
            SleepModeEvents.StartCountdownRequest.Publish(time);

            // The subscription comes after the publish, so the first value must already reflect
            // the countdown request; Take(1) checks only that value.
            _service.SleepModeNotificationStream
                .Take(1)
                .Subscribe(notification =>
                {
                    Assert.AreEqual(expectedValue.LeftTime, notification.LeftTime);
                    Assert.AreEqual(expectedValue.Status, notification.Status);
                });
        }

        [Test]
        public void Service_Should_Publish_Value_With_Stopped_Status_On_Stream_And_CountdownFinished_Event()
        {
            // Arrange
            var wasPublished = false;
            // Subscribing before AudioEnded is published is what lets the flag catch the
            // CountdownFinished event that the service is expected to raise in response.
            EventsHub.EventsStream<SleepModeEvents.CountdownFinished>()
                .Take(1)
                .Subscribe(_ => wasPublished = true);

            // Act
            AudioPositionEvents.AudioEnded.Publish(123, 456);

            _service.SleepModeNotificationStream
                .Take(1)
                .Subscribe(notification => Assert.AreEqual(SleepModeStatus.Stopped, notification.Status));

            // The flag is set only if CountdownFinished arrived during the publish above.
            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void Service_Should_Publish_Value_With_Stopped_Status_When_PlaybackCleared_Event_Has_Occurred()
        {
            // Arrange
            var wasPublished = false;
            // The flag records the PlaybackCleared event itself as it passes through the hub.
            EventsHub.EventsStream<PlaybackEvents.PlaybackCleared>()
                .Subscribe(_ => wasPublished = true);

            // Act
            PlaybackEvents.PlaybackCleared.Publish();

            // Assert
            _service.SleepModeNotificationStream
                .Take(1)
                .Subscribe(notification => Assert.AreEqual(SleepModeStatus.Stopped, notification.Status));

            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void Stream_Should_Publish_Expected_Default_Value()
        {
            // Arrange
            var expectedDefaultValue = SleepModeNotification.CountingStopped(
                timesCounted: 0,
                _defaultTimeToSleep);

            // With no event published, the first value must be a stopped notification carrying the
            // thirty minutes from the mocked settings.
            _service.SleepModeNotificationStream
                  .Take(1)
                  .Subscribe(notification =>
                  {
                      Assert.AreEqual(expectedDefaultValue.Status, notification.Status);
                      Assert.AreEqual(expectedDefaultValue.LeftTime, notification.LeftTime);
                  });
        }

        [Test]
        public void Stream_Should_Publish_Expected_Default_Value_For_Every_Subscription()
        {
            // Arrange
            var expectedDefaultValue = SleepModeNotification.CountingStopped(
                timesCounted: 0,
                _defaultTimeToSleep);

            // The first subscription must receive the default value.
            _service.SleepModeNotificationStream
                  .Take(1)
                  .Subscribe(delegate (SleepModeNotification notification)
                  {
                      Assert.AreEqual(expectedDefaultValue.Status, notification.Status);
                      Assert.AreEqual(expectedDefaultValue.LeftTime, notification.LeftTime);
                  });

            // A second, separate subscription must also receive the default, so the value is not
            // handed out only once.
            _service.SleepModeNotificationStream
                  .Take(1)
                  .Subscribe(delegate (SleepModeNotification notification)
                  {
                      Assert.AreEqual(expectedDefaultValue.Status, notification.Status);
                      Assert.AreEqual(expectedDefaultValue.LeftTime, notification.LeftTime);
                  });
        }

        [Test]
        public void Stream_Should_Publish_Expected_Value_For_Every_Subscription_When_StartCountdownRequest_Has_Occurred()
        {
            // Arrange
            var time = _defaultTimeToSleep.Subtract(TimeSpan.FromMinutes(5));
            var expectedValue = SleepModeNotification.CountingInProgress(0, time);
            _playbackService.Setup(x => x.IsPlaying()).Returns(false);

            // Act
            SleepModeEvents.StartCountdownRequest.Publish(time);

            // The countdown state must reach this late subscriber after the publish.
            _service.SleepModeNotificationStream
               .Take(1)
               .Subscribe(delegate (SleepModeNotification notification)
               {
                   Assert.AreEqual(expectedValue.LeftTime, notification.LeftTime);
                   Assert.AreEqual(expectedValue.Status, notification.Status);
               });

            // A second subscriber must see the same in-progress state, with 25 minutes left.
            _service.SleepModeNotificationStream
                .Take(1)
                .Subscribe(delegate (SleepModeNotification notification)
                {
                    Assert.AreEqual(expectedValue.LeftTime, notification.LeftTime);
                    Assert.AreEqual(expectedValue.Status, notification.Status);
                });
        }
    }
}
