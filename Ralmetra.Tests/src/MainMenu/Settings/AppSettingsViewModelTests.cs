/*
 * Unit tests for the app settings view model, each built from a container and a set of Moq mocks.
 * Each test arranges mock return values, constructs the view model, drives a command, a stream, an
 * event or the view's lifecycle, then calls Clear on the view model before asserting. The Kindle
 * tests push values through BehaviorSubjects and read CanToggleKindleSync after every push. The
 * key-press tests publish main-view events and check whether settings-level events follow,
 * depending on the dialog state and on whether OnDisappear ran.
 */
using NUnit.Framework;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Realms;
using Moq;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Dialogs;
using Ralmetra.Events.MainView;
using Ralmetra.Events.AppSettings;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Domain;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Common.Events.DomainEvents;

namespace Ralmetra.Tests.MainMenu.Settings
{
    [TestFixture]
    public class AppSettingsViewModelTests
    {
        /// <summary>
        /// Scheduler provider handed to the stream subscription in the theme test.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        /// <summary>
        /// Container passed to every AppSettingsViewModel constructor in this fixture.
        /// </summary>
        private IContainer _container;
        private Mock<IRealmFactory> _realmFactory;
        private Mock<ISettingsRepository> _settingsRepository;
        private Mock<IAudioSettings> _audioSettings;
        private Mock<IAccountSettings> _accountSettings;
        private Mock<IPlatformInfo> _platformInfo;
        private Mock<IDialogService> _dialogService;
        private Mock<IBluetoothPermissionService> _bluetoothPermissionService;
        private Mock<IAppConfig> _appConfig;
        private Mock<IReaderSettings> _readerSettings;
        private Mock<IKindleAvailabilityService> _kindleAvailabilityService;
        private Mock<IKindleSyncManager> _kindleSyncManager;
        private Mock<IKindleTransferManager> _kindleTransferManager;
        private Mock<IKindleContentPurgeWorkflow> _kindleContentPurgeWorkflow;
        /// <summary>
        /// The realm and its fake configuration are released in TearDown after each test.
        /// </summary>
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;

        /// <summary>
        /// Disposes the realm first and then the fake realm configuration.
        /// </summary>
        [TearDown]
        public void TearDown()
        {
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        /// <summary>
        /// Runs the application's own container configuration and then registers the test mocks on
        /// the same container.
        /// </summary>
        private void ConfigureContainer()
        {
            IoCContainer.ConfigureContainer(_container);
            _container.RegisterConstant<IPlatformInfo>(_platformInfo.Object);
            _container.RegisterConstant<IDialogService>(_dialogService.Object);
            _container.RegisterConstant<IBluetoothPermissionService>(_bluetoothPermissionService.Object);
            _container.RegisterConstant<IRealmFactory>(_realmFactory.Object);

            _container.RegisterConstant<IDialogService>(_dialogService.Object);
            // These registrations take lambdas, so each mock's Object is read from its field when
            // the factory is invoked, not when it is registered.
            _container.RegisterType<IKindleAvailabilityService>(() => _kindleAvailabilityService.Object);
            _container.RegisterType<IKindleSyncManager>(() => _kindleSyncManager.Object);
            _container.RegisterType<IKindleTransferManager>(() => _kindleTransferManager.Object);
            _container.RegisterType<IKindleContentPurgeWorkflow>(() => _kindleContentPurgeWorkflow.Object);
        }

        [Test]
        public void ToggleAudioLeftToPlayDisplayModeCommand_WhenExecuted_TogglesAudiobookPositionDisplayModeInSettings()
        {
            // Arranges a logged-out account in country PL, with Kindle unsupported and both Kindle
            // streams emitting false.
            _accountSettings.SetupGet(x => x.Country).Returns(Country.PL);
            _appConfig.SetupGet(x => x.IsUserLoggedIn).Returns(false);
            _audioSettings.Setup(x => x.TogglePositionDisplayMode());
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(false);
            SetupEmptyKindleStreams();

            // get our test subject
            var sut = new AppSettingsViewModel(_container);
            // run 
            sut.ToggleAudioLeftToPlayDisplayModeCommand.Execute(null);

            // Clear runs before the assertion, so it still runs when the assertion throws.
            sut.Clear();
            // test
            _audioSettings.Verify(x => x.TogglePositionDisplayMode(), Times.Once);
        }

        [Test]
        public void ToggleThemeCommand_ShouldPublish_ExpectedValueOnStream()
        {
            // Kindle is reported unsupported and both Kindle streams emit a single false, so only
            // the theme command affects the outcome.
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(false);
            SetupEmptyKindleStreams();

            var sut = new AppSettingsViewModel(_container);

            bool wasResultProduced = false;
            sut.SubSettingsViewRequestStream.SubscribeOn(_schedule.Immediate).ObserveOn(_schedule.Immediate)
                .Subscribe(kind =>
                {
                    wasResultProduced = true;
                    // Any value other than Look makes this assertion fail inside the subscriber.
                    Assert.AreEqual(SubSettingsViewKind.Look, kind);
                }, e =>
                {
                    // An error on the stream resets the flag, so a stream that emits and then
                    // errors still fails the final assertion.
                    wasResultProduced = false;
                });

            sut.ToggleThemeCommand.Execute(null);
            sut.Clear();
            Assert.IsTrue(wasResultProduced);
        }

        [Test]
        public void CanToggleKindleSync_WhenKindleSyncInProgress_ReturnsFalse()
        {
            // BehaviorSubject gives the view model false immediately on subscribe, then whatever
            // OnNext pushes later.
            var subject = new BehaviorSubject<bool>(false);
            _kindleSyncManager.SetupGet(x => x.IsSynchronizing).Returns(subject);
            // Transfer stays at a single false, so only the sync subject can change
            // CanToggleKindleSync here.
            _kindleTransferManager.SetupGet(x => x.IsTransferring).Returns(Observable.Return<bool>(false));
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);

            // get our test subject
            var sut = new AppSettingsViewModel(_container);
            // Reading the property after each push traces the expected sequence: false gives true,
            // true gives false, false again gives true.
            var initialState = sut.CanToggleKindleSync;
            subject.OnNext(true);
            var afterSyncBeginState = sut.CanToggleKindleSync;
            subject.OnNext(false);
            var afterSyncEndState = sut.CanToggleKindleSync;

            sut.Clear();

            // Assert.Multiple reports all three states together instead of stopping at the first
            // failure.
            Assert.Multiple(() =>
            {
                Assert.IsTrue(initialState);
                Assert.IsFalse(afterSyncBeginState);
                Assert.IsTrue(afterSyncEndState);
            });
        }

        [Test]
        public void CanToggleKindleSync_WhenKindleTransferInProgress_ReturnsFalse()
        {
            // Mirror of the sync test: sync stays at a single false while the transfer subject
            // drives the state.
            _kindleSyncManager.SetupGet(x => x.IsSynchronizing).Returns(Observable.Return<bool>(false));
            var subject = new BehaviorSubject<bool>(false);
            _kindleTransferManager.SetupGet(x => x.IsTransferring).Returns(subject);
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);

            // get our test subject
            var sut = new AppSettingsViewModel(_container);
            // The same trace, driven by the transfer stream: true, then false, then true again.
            var initialState = sut.CanToggleKindleSync;
            subject.OnNext(true);
            var afterTransferBeginState = sut.CanToggleKindleSync;
            subject.OnNext(false);
            var afterTransferEndState = sut.CanToggleKindleSync;

            sut.Clear();

            Assert.Multiple(() =>
            {
                Assert.IsTrue(initialState);
                Assert.IsFalse(afterTransferBeginState);
                Assert.IsTrue(afterTransferEndState);
            });
        }

        [Test]
        public void MainViewEventsPageDownKeyPressedEventShouldPublishPageDownKeyPressed_WhenViewIsActive()
        {
            SetupEmptyKindleStreams();
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
            // No dialog is showing and the view has not disappeared, so the main-view key press is
            // expected to come out as a settings-level PageDownKeyPressed.
            _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
            var wasEventPublished = false;
            // Take(1) ends the subscription after the first event, and the using block disposes it
            // when the test ends.
            using (EventsHub.EventsStream<AppSettingsEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true))
            {
                var sut = new AppSettingsViewModel(_container);

                MainViewEvents.PageDownKeyPressed.Publish();
                sut.Clear();

                Assert.IsTrue(wasEventPublished);
            }
        }

        [Test]
        public void MainViewEventsPageDownKeyPressedEventShouldPublishNotPageDownKeyPressed_WhenViewIsActiveAndIsShowingDialog()
        {
            SetupEmptyKindleStreams();
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
            // With a dialog showing, the same key press must not reach the settings event stream.
            _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
            var wasEventPublished = false;
            using (EventsHub.EventsStream<AppSettingsEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true))
            {
                var sut = new AppSettingsViewModel(_container);

                MainViewEvents.PageDownKeyPressed.Publish();
                sut.Clear();

                Assert.IsFalse(wasEventPublished);
            }
        }

        [Test]
        public void MainViewEventsPageUpKeyPressedEventShouldPublishPageUpKeyPressed_WhenViewIsActive()
        {
            SetupEmptyKindleStreams();
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
            // Page-up counterpart of the page-down test above: no dialog, view active, event
            // expected.
            _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
            var wasEventPublished = false;
            using (EventsHub.EventsStream<AppSettingsEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true))
            {
                var sut = new AppSettingsViewModel(_container);

                MainViewEvents.PageUpKeyPressed.Publish();
                sut.Clear();

                Assert.IsTrue(wasEventPublished);
            }
        }

        [Test]
        public void MainViewEventsPageUpKeyPressedEventShouldNotPublishPageUpKeyPressed_WhenViewIsActiveAndIsShowingDialog()
        {
            SetupEmptyKindleStreams();
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
            // Dialog showing, so the page-up event must not be forwarded.
            _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
            var wasEventPublished = false;
            using (EventsHub.EventsStream<AppSettingsEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true))
            {
                var sut = new AppSettingsViewModel(_container);

                MainViewEvents.PageUpKeyPressed.Publish();
                sut.Clear();

                Assert.IsFalse(wasEventPublished);
            }
        }

        [Test]
        public void MainViewEventsPageDownKeyPressedEventShouldPublishNotPageDownKeyPressed_WhenViewIsNotActive()
        {
            SetupEmptyKindleStreams();
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
            _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
            var wasEventPublished = false;
            using (EventsHub.EventsStream<AppSettingsEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true))
            {
                var sut = new AppSettingsViewModel(_container);

                // OnDisappear runs before the key press, so the view counts as inactive even
                // though no dialog is showing.
                sut.OnDisappear();
                MainViewEvents.PageDownKeyPressed.Publish();
                sut.Clear();

                Assert.IsFalse(wasEventPublished);
            }
        }

        [Test]
        public void MainViewEventsPageUpKeyPressedEventShouldNotPublishPageUpKeyPressed_WhenViewIsNotActive()
        {
            SetupEmptyKindleStreams();
            _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
            _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
            var wasEventPublished = false;
            using (EventsHub.EventsStream<AppSettingsEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true))
            {
                var sut = new AppSettingsViewModel(_container);

                // Same inactive-view check as above, this time for page-up.
                sut.OnDisappear();
                MainViewEvents.PageUpKeyPressed.Publish();
                sut.Clear();

                Assert.IsFalse(wasEventPublished);
            }
        }

        /// <summary>
        /// Gives the sync and transfer properties a stream that emits one false and completes, for
        /// tests where Kindle activity does not matter.
        /// </summary>
        private void SetupEmptyKindleStreams()
        {
            _kindleSyncManager.SetupGet(x => x.IsSynchronizing).Returns(Observable.Return<bool>(false));
            _kindleTransferManager.SetupGet(x => x.IsTransferring).Returns(Observable.Return<bool>(false));
        }
    }
}
