/*
 * NUnit tests drive PlayerViewModel through its commands, its position properties and Initialize,
 * with the services it uses replaced by Moq mocks that are resolved from _container. A typical
 * test first sets up the mocks it needs. It then builds the view model from the container and
 * calls Initialize with navigation parameters that name an audiobook or a sample. Finally it
 * asserts on view-model state, on events seen through the static EventsHub streams, or on calls
 * verified against the mocks. Setups must come before construction and Initialize, because
 * assertions follow those calls at once with no waiting. Each test ends with Cleanup, which resets
 * playback setups and destroys the view model, and TearDown then disposes the in-memory Realm and
 * its fake configuration.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.AudioPlayer.Common.Extensions;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.AudioPlayer.Services.PlayerAction;
using Ralmetra.Core.AudioPlayer.Services.SleepMode;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.TestUtils.Extensions;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Dialogs;
using Ralmetra.Events.Player;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events.SynchronizeEvents;
using Ralmetra.Mobile.Common.Exceptions;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Migrations;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Download.Temp;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Position;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Player;
using Ralmetra.Player.FilepathService;
using Ralmetra.Player.Sample;
using Ralmetra.Player.Toc;
using Ralmetra.Publication;
using Ralmetra.TextFragment;
using Moq;
using NUnit.Framework;
using Optional;
using Prism.Navigation;
using Realms;
using Ralmetra.Car;
using Ralmetra.Mobile.Domain;
using Ralmetra.Service.AppLifecycle;
using static Ralmetra.Events.Player.PlayerViewEvents;

namespace Ralmetra.Tests.Player
{
    [TestFixture]
    public partial class PlayerViewModelTests
    {
        /// <summary>
        /// Skip interval in seconds; _skipTime wraps the same constant as a TimeSpan, so changing
        /// this value changes both.
        /// </summary>
        private const int SkipTimeInSec = 30;

        private readonly TimeSpan _skipTime = TimeSpan.FromSeconds(SkipTimeInSec);
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        /// <summary>
        /// Container that every PlayerViewModel here is constructed from; ConfigureContainer puts
        /// the app registrations into it, plus the mock objects declared below.
        /// </summary>
        private IContainer _container;
        /// <summary>
        /// In-memory Realm used by a test; TearDown disposes it first and only then disposes
        /// _fakeRealmConfig.
        /// </summary>
        private Realm _inMemoryRealm;
        private FakeRealmConfig? _fakeRealmConfig;

        /// <summary>
        /// Mock collaborators of the view model. ConfigureContainer registers the Object of most of
        /// them as constants; _audioSettings, _publicationRepository and _unlimitedInfoRepository
        /// are not among the registrations it makes.
        /// </summary>
        private Mock<IRealmFactory> _realmFactory;
        private Mock<ISettingsRepository> _settingsRepository;
        private Mock<INativeNavigationService> _nativeNavigationService;
        private Mock<ILogService> _logService;
        private Mock<IAudioDownloadService> _audioDownloadService;
        private Mock<IRalmetraPlaybackService> _ralmetraPlaybackService;
        private Mock<IAudioContentService> _audioContentService;
        private Mock<INativeDialogService> _nativeDialogService;
        private Mock<IConnectivity> _connectivity;
        private Mock<ICoverService> _coverService;
        private Mock<IAudioAutoDownloadService> _audioAutoDownloadService;
        private Mock<IPositionSyncService> _positionSyncService;
        private Mock<IPublicationFileService> _publicationFileService;
        private Mock<ITextFragmentService> _textFragmentService;
        private Mock<ISyncRequestController> _syncRequestController;
        private Mock<INetworkDownloadPermissionHandler> _networkDownloadPermissionHandler;
        private Mock<IPublicationMetaService> _publicationMetaService;
        private Mock<ITempFileDownloadService> _tempFileDownloadService;
        private Mock<IPlayerNavigationService> _playerNavigationService;
        private Mock<ICoverDownloadService> _coverDownloadService;
        private Mock<ISleepModeStateModel> _sleepModeStateModel;
        private Mock<IPublicationRepository> _publicationRepository;
        /// <summary>
        /// Supplies PositionDisplayMode and PreferredView to the player; tests either fix the mode
        /// per case or make it toggle through ConfigureAudioSettingsMockDisplayMode.
        /// </summary>
        private Mock<IAudioSettings> _audioSettings;
        private Mock<IAppOrientationService> _appOrientationService;
        private Mock<IBluetoothConnectionService> _bluetoothConnectionService;
        private Mock<ICarAvailabilityService> _carAvailabilityService;
        private Mock<IPlatformInfo> _platformInfo;
        /// <summary>
        /// In the navigation tests GetCurrent returns a per-test loose IUnlimitedInfo mock
        /// describing the user's unlimited access.
        /// </summary>
        private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
        private Mock<ILocalize> _localize;
        private Mock<ISyncManager> _syncManager;
        private Mock<IBluetoothPermissionService> _bluetoothPermissionService;
        private Mock<IPlayerTocViewModel> _playerTocViewModel;
        /// <summary>
        /// The DetermineSwitchAction result chooses what NavigateToEbook publishes in these tests:
        /// OpenReader leads to SwitchToViewerRequest, while BuyEbook and RestoreFromTrash lead to
        /// OpenEbookFromAudioInViewer.
        /// </summary>
        private Mock<ISwitchToReaderService> _switchToReaderService;
        private Mock<INativeExceptionHelper> _nativeExceptionHelper;

        /// <summary>
        /// Runs after every test; disposal order is the Realm before the fake configuration.
        /// </summary>
        [TearDown]
        public void TearDown()
        {
            _inMemoryRealm.Dispose();
            _fakeRealmConfig!.Dispose(); // ! is mandatory because TearDown is called after each test on a new instance of this class
        }

        /// <summary>
        /// Fills _container for PlayerViewModel: the app's own registrations first, then each
        /// listed mock's Object as a constant instance, so the view model receives these mocks as
        /// its services.
        /// </summary>
        private void ConfigureContainer()
        {
            // App registrations are added first, so every RegisterConstant call below comes after
            // the defaults for the same services.
            IoCContainer.ConfigureContainer(_container);
            _container.RegisterConstant(_playerTocViewModel.Object);
            _container.RegisterConstant(_bluetoothPermissionService.Object);
            _container.RegisterConstant(_localize.Object);
            _container.RegisterConstant(_syncManager.Object);
            _container.RegisterConstant(_realmFactory.Object);
            _container.RegisterConstant(_settingsRepository.Object);
            _container.RegisterConstant(_nativeNavigationService.Object);
            _container.RegisterConstant(_logService.Object);
            _container.RegisterConstant(_audioDownloadService.Object);
            _container.RegisterConstant(_ralmetraPlaybackService.Object);
            _container.RegisterConstant(_audioContentService.Object);
            _container.RegisterConstant(_nativeDialogService.Object);
            _container.RegisterConstant(_connectivity.Object);
            _container.RegisterConstant(_coverService.Object);
            _container.RegisterConstant(_audioAutoDownloadService.Object);
            _container.RegisterConstant(_positionSyncService.Object);
            _container.RegisterConstant(_publicationFileService.Object);
            _container.RegisterConstant(_textFragmentService.Object);
            _container.RegisterConstant(_syncRequestController.Object);
            _container.RegisterConstant(_networkDownloadPermissionHandler.Object);
            _container.RegisterConstant(_publicationMetaService.Object);
            _container.RegisterConstant(_tempFileDownloadService.Object);
            _container.RegisterConstant(_playerNavigationService.Object);
            _container.RegisterConstant(_coverDownloadService.Object);
            _container.RegisterConstant(_sleepModeStateModel.Object);
            _container.RegisterConstant(_appOrientationService.Object);
            _container.RegisterConstant(_bluetoothConnectionService.Object);
            _container.RegisterConstant(_carAvailabilityService.Object);
            _container.RegisterConstant(_platformInfo.Object);
            _container.RegisterConstant(_switchToReaderService.Object);
            _container.RegisterConstant(_nativeExceptionHelper.Object);
        }

        /// <summary>
        /// Navigation parameters for opening an audiobook by local id; openReaderOnFailure defaults
        /// to true, and only the two tests that expect GoBack without a reader event pass false.
        /// </summary>
        private static NavigationParameters CreateAudiobookNavigationParameters(
            Guid localPublicationId, bool openReaderOnFailure = true)
        {
            // AudiobookId goes in as the Guid's string form rather than as a Guid, while
            // OpenReaderOnFailure stays a bool value.
            return new NavigationParameters
            {
                { "AudiobookId", localPublicationId.ToString() },
                { "OpenReaderOnFailure", openReaderOnFailure }
            };
        }

        /// <summary>
        /// Each case gives a start and end display mode, a 60-second chapter, a 120-second book,
        /// the chapter's offset in the book, the position within the chapter, and the expected
        /// CurrentPosition before and after toggling. The expected values follow one rule:
        /// CurrentPosition mode reports the position within the chapter, and LeftToPlay mode
        /// reports offset plus that position. For offset 60 and position 30, CurrentPosition mode
        /// reads 30 and LeftToPlay mode reads 60 + 30 = 90. With offset 0 both modes agree, so
        /// those cases show no change.
        /// </summary>
        [Test]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 0, 0, 0)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 30, 30, 30)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 60, 60, 60)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 0, 0, 60)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 30, 30, 90)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 60, 60, 120)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 0, 0, 0)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 30, 30, 30)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 60, 60, 60)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 0, 60, 0)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 30, 90, 30)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 60, 120, 60)]
        public void
            CurrentPosition_WhenDisplayModeIsToggled_IsRecalculatedForNewMode(AudioPositionDisplayMode startDisplayMode,
                AudioPositionDisplayMode endDisplayMode, int lengthInSeconds, int bookLengthInSeconds,
                int offsetInBook, int chapterPosition, int startPosition, int endPosition)
        {
            // A fresh publication id per case; the helper receives it together with offset,
            // chapter length, book length and a trailing 1.
            var localPublicationId = Guid.NewGuid();
            ConfigureMocksForAudioPositionTests(localPublicationId, offsetInBook, lengthInSeconds, bookLengthInSeconds,
                1);
            // Set up before the view model is built, so every read of PositionDisplayMode from
            // here on goes through the toggling closure and starts at startDisplayMode.
            ConfigureAudioSettingsMockDisplayMode(startDisplayMode, endDisplayMode);
            var viewModel = new PlayerViewModel(_container);

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            viewModel.Initialize(navigationParams);
            // Written after Initialize, onto the audio file that Initialize loaded; the value is
            // seconds within the chapter, not within the book.
            viewModel.CurrentAudioFile.CurrentPosition = chapterPosition;

            // Assert.Multiple reports both checks even if the first fails; the toggle runs between
            // the two reads inside the block.
            Assert.Multiple(() =>
            {
                Assert.AreEqual(startPosition, viewModel.CurrentPosition);
                // The end value only matches if this command calls TogglePositionDisplayMode on
                // the settings mock, whose callback switches the mode and raises PropertyChanged.
                viewModel.TogglePositionDisplayModeCommand.Execute(null);
                Assert.AreEqual(endPosition, viewModel.CurrentPosition);
            });

            // Plain Cleanup without CloseViewWithoutSync, because closeWithoutSync defaults to
            // false.
            Cleanup(viewModel);
        }

        /// <summary>
        /// Same grid of cases, now checking LeftToPlay. CurrentPosition mode gives chapter length
        /// minus chapter position, and LeftToPlay mode gives book length minus offset minus chapter
        /// position. For offset 0 and position 30, the first mode gives 60 − 30 = 30 and the second
        /// gives 120 − 0 − 30 = 90. Every offset-60 case expects equal values in both modes,
        /// because 120 − 60 equals the 60-second chapter.
        /// </summary>
        [Test]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 0, 60, 120)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 30, 30, 90)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 60, 0, 60)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 0, 60, 60)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 30, 30, 30)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 60, 0, 0)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 0, 120, 60)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 30, 90, 30)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 60, 60, 0)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 0, 60, 60)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 30, 30, 30)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 60, 0, 0)]
        public void
            LeftToPlay_WhenDisplayModeIsToggled_IsRecalculatedForNewMode(AudioPositionDisplayMode startDisplayMode,
                AudioPositionDisplayMode endDisplayMode, int lengthInSeconds, int bookLengthInSeconds,
                int offsetInBook, int chapterPosition, int startLeftToPlay, int endLeftToPlay)
        {
            var localPublicationId = Guid.NewGuid();
            ConfigureMocksForAudioPositionTests(localPublicationId, offsetInBook, lengthInSeconds, bookLengthInSeconds,
                1);
            ConfigureAudioSettingsMockDisplayMode(startDisplayMode, endDisplayMode);
            var viewModel = new PlayerViewModel(_container);

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            viewModel.Initialize(navigationParams);
            // Same ordering as the CurrentPosition toggle test: the chapter position is applied
            // only after Initialize has loaded the file.
            viewModel.CurrentAudioFile.CurrentPosition = chapterPosition;

            Assert.Multiple(() =>
            {
                Assert.AreEqual(startLeftToPlay, viewModel.LeftToPlay);
                viewModel.TogglePositionDisplayModeCommand.Execute(null);
                Assert.AreEqual(endLeftToPlay, viewModel.LeftToPlay);
            });

            Cleanup(viewModel);
        }

        /// <summary>
        /// Makes the settings mock behave like a two-state switch between primaryMode and
        /// secondaryMode, so a test can execute the real toggle command and watch the view model
        /// follow the new mode.
        /// </summary>
        private void ConfigureAudioSettingsMockDisplayMode(AudioPositionDisplayMode primaryMode,
            AudioPositionDisplayMode secondaryMode)
        {
            // Captured local that carries the current mode between calls; the getter is given a
            // lambda rather than a value, so each read sees the latest toggle.
            var displayMode = primaryMode;
            _audioSettings.SetupGet(x => x.PositionDisplayMode).Returns(() => displayMode);
            _audioSettings.Setup(x => x.TogglePositionDisplayMode())
                .Callback(() =>
                {
                    // Alternates between the two modes, so a second toggle returns to primaryMode
                    // and a third reaches secondaryMode again.
                    displayMode = displayMode == primaryMode ? secondaryMode : primaryMode;
                    // Raises PropertyChanged for PositionDisplayMode on the mock, using Moq's "+=
                    // null" form to name the event. Without it, anything listening to the settings
                    // object would not learn that the getter now returns a different mode.
                    _audioSettings.Raise(it => it.PropertyChanged += null, new System.ComponentModel.PropertyChangedEventArgs(nameof(IAudioSettings.PositionDisplayMode)));
                });
        }

        /// <summary>
        /// Each case moves the chapter position by step seconds and expects CurrentPosition to move
        /// by the same amount and to report a change. In LeftToPlay mode with offset 60, position
        /// 30 reads as 60 + 30 = 90, and a step of −1 gives 89. CurrentPosition mode ignores the
        /// offset, so its offset-0 and offset-60 cases expect the same numbers.
        /// </summary>
        [Test]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 0, 0, 30, 30)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 30, 30, -30, 0)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 30, 30, 1, 31)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 30, 30, -1, 29)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 0, 0, 30, 30)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 30, 30, -30, 0)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 30, 30, 1, 31)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 30, 30, -1, 29)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 0, 0, 30, 30)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 30, 30, -30, 0)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 30, 30, 1, 31)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 30, 30, -1, 29)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 0, 60, 30, 90)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 30, 90, -30, 60)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 30, 90, 1, 91)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 30, 90, -1, 89)]
        public void CurrentPosition_IsChangingDuringAudiobookPlayback(AudioPositionDisplayMode displayMode,
            int lengthInSeconds, int bookLengthInSeconds, int offsetInBook, int chapterPosition,
            int startPosition, int step, int endPosition)
        {
            var localPublicationId = Guid.NewGuid();
            ConfigureMocksForAudioPositionTests(localPublicationId, offsetInBook, lengthInSeconds, bookLengthInSeconds,
                1);
            // A constant mode for the whole test, unlike the toggling helper, so only the position
            // changes between the two reads.
            _audioSettings.SetupGet(x => x.PositionDisplayMode).Returns(displayMode);
            var viewModel = new PlayerViewModel(_container);
            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            viewModel.Initialize(navigationParams);
            viewModel.CurrentAudioFile.CurrentPosition = chapterPosition;

            Assert.Multiple(() =>
            {
                Assert.AreEqual(startPosition, viewModel.CurrentPosition);
                // The action changes nothing but CurrentAudioFile.CurrentPosition, and the helper
                // is told to expect a change report for the view model's CurrentPosition.
                viewModel.AssertPropertyChangedWasRaised(
                    x => x.CurrentPosition, x => { x.CurrentAudioFile.CurrentPosition += step; }
                );
                Assert.AreEqual(endPosition, viewModel.CurrentPosition);
            });

            Cleanup(viewModel);
        }

        /// <summary>
        /// Positive steps shrink LeftToPlay and negative steps grow it. In LeftToPlay mode with
        /// offset 0 and position 0, the value is 120 − 0 − 0 = 120, and a step of 30 gives 90.
        /// CurrentPosition mode ignores book length and offset, so offset 60 with position 30 reads
        /// 60 − 30 = 30, and a step of 1 gives 29.
        /// </summary>
        [Test]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 0, 60, 30, 30)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 30, 30, -30, 60)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 30, 30, 1, 29)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 0, 30, 30, -1, 31)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 0, 60, 30, 30)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 30, 30, -30, 60)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 30, 30, 1, 29)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition,
            60, 120, 60, 30, 30, -1, 31)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 0, 120, 30, 90)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 30, 90, -30, 120)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 30, 90, 1, 89)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 0, 30, 90, -1, 91)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 0, 60, 30, 30)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 30, 30, -30, 60)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 30, 30, 1, 29)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay,
            60, 120, 60, 30, 30, -1, 31)]
        public void LeftToPlay_IsChangingDuringAudiobookPlayback(AudioPositionDisplayMode displayMode,
            int lengthInSeconds, int bookLengthInSeconds, int offsetInBook, int chapterPosition,
            int startLeftToPlay, int step, int endLeftToPlay)
        {
            var localPublicationId = Guid.NewGuid();
            ConfigureMocksForAudioPositionTests(localPublicationId, offsetInBook, lengthInSeconds, bookLengthInSeconds,
                1);
            _audioSettings.SetupGet(x => x.PositionDisplayMode).Returns(displayMode);
            var viewModel = new PlayerViewModel(_container);
            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            viewModel.Initialize(navigationParams);
            viewModel.CurrentAudioFile.CurrentPosition = chapterPosition;

            Assert.Multiple(() =>
            {
                Assert.AreEqual(startLeftToPlay, viewModel.LeftToPlay);
                viewModel.AssertPropertyChangedWasRaised(
                    x => x.LeftToPlay, x => { x.CurrentAudioFile.CurrentPosition += step; }
                );
                Assert.AreEqual(endLeftToPlay, viewModel.LeftToPlay);
            });

            // Cleanup closes the view without sync before Destroy here, unlike the CurrentPosition
            // playback test above.
            Cleanup(viewModel, true);
        }

        /// <summary>
        /// Sample playback has no book offset, and the test sets book length equal to chapter
        /// length. So both display modes expect the same numbers: CurrentPosition is the chapter
        /// position itself, for example 30 + (−1) = 29.
        /// </summary>
        [Test]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, 60, 0, 0, 30, 30)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, 60, 30, 30, -30, 0)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, 60, 30, 30, 1, 31)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, 60, 30, 30, -1, 29)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, 60, 0, 0, 30, 30)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, 60, 30, 30, -30, 0)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, 60, 30, 30, 1, 31)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, 60, 30, 30, -1, 29)]
        public void CurrentPosition_IsChangingDuringSamplePlayback(AudioPositionDisplayMode displayMode,
            int lengthInSeconds, int chapterPosition, int startPosition, int step, int endPosition)
        {
            // Sample runs use their own mock helper instead of
            // ConfigureMocksForAudioPositionTests, with the display mode held fixed.
            ConfigureMocksForSamplePositionTests(displayMode);
            var viewModel = new PlayerViewModel(_container);

            // The sample helper returns a mock, so Initialize gets its Object below; the URLs and
            // title are only passed through to the view model.
            var navigationParams = CreateSampleNavigationParameters("https://audio.example/sample.mp3",
                "https://audio.example/cover.jpg",
                "Test sample");
            viewModel.Initialize(navigationParams.Object);
            // Lengths are assigned after Initialize, directly on the loaded file, because the
            // sample parameters carry no length. Both are 60, so chapter-based and book-based
            // figures coincide.
            viewModel.CurrentAudioFile.LengthInSeconds = lengthInSeconds;
            viewModel.CurrentAudioFile.BookLengthInSeconds = lengthInSeconds;
            viewModel.CurrentAudioFile.CurrentPosition = chapterPosition;

            Assert.Multiple(() =>
            {
                Assert.AreEqual(startPosition, viewModel.CurrentPosition);
                viewModel.AssertPropertyChangedWasRaised(
                    x => x.CurrentPosition, x => { x.CurrentAudioFile.CurrentPosition += step; }
                );
                Assert.AreEqual(endPosition, viewModel.CurrentPosition);
            });

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// For a sample, LeftToPlay is 60 minus the position in either mode: from 30, a step of −30
        /// gives 60 and a step of 1 gives 29.
        /// </summary>
        [Test]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, 60, 0, 60, 30, 30)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, 60, 30, 30, -30, 60)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, 60, 30, 30, 1, 29)]
        [TestCase(AudioPositionDisplayMode.CurrentPosition, 60, 30, 30, -1, 31)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, 60, 0, 60, 30, 30)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, 60, 30, 30, -30, 60)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, 60, 30, 30, 1, 29)]
        [TestCase(AudioPositionDisplayMode.LeftToPlay, 60, 30, 30, -1, 31)]
        public void LeftToPlay_IsChangingDuringSamplePlayback(AudioPositionDisplayMode displayMode,
            int lengthInSeconds, int chapterPosition, int startLeftToPlay, int step, int endLeftToPlay)
        {
            ConfigureMocksForSamplePositionTests(displayMode);
            var viewModel = new PlayerViewModel(_container);

            var navigationParams = CreateSampleNavigationParameters("https://audio.example/sample.mp3",
                "https://audio.example/cover.jpg",
                "Test sample");
            viewModel.Initialize(navigationParams.Object);
            viewModel.CurrentAudioFile.LengthInSeconds = lengthInSeconds;
            viewModel.CurrentAudioFile.BookLengthInSeconds = lengthInSeconds;
            viewModel.CurrentAudioFile.CurrentPosition = chapterPosition;

            Assert.Multiple(() =>
            {
                Assert.AreEqual(startLeftToPlay, viewModel.LeftToPlay);
                viewModel.AssertPropertyChangedWasRaised(
                    x => x.LeftToPlay, x => { x.CurrentAudioFile.CurrentPosition += step; }
                );
                Assert.AreEqual(endLeftToPlay, viewModel.LeftToPlay);
            });
            Cleanup(viewModel, true);
        }

        /// <summary>
        /// Sets up what sample playback reads. It fixes the display mode, reports a connected
        /// network and returns a placeholder cover for any sample. The jump, state and
        /// temp-download streams complete without emitting, so no event disturbs the position
        /// checks. IsPlaying reports true, and Play completes empty.
        /// </summary>
        private void ConfigureMocksForSamplePositionTests(AudioPositionDisplayMode displayMode)
        {
            _audioSettings.SetupGet(x => x.PositionDisplayMode).Returns(displayMode);
            _connectivity.SetupGet(x => x.IsConnected).Returns(true);
            _coverService.Setup(x => x.RetrieveCover(It.IsAny<IAudioSampleModel>())).Returns(
                PublicationCover.PlaceHolder
            );
            _ralmetraPlaybackService.SetupGet(x => x.JumpElementAddedStream).Returns(Observable.Empty<Unit>());
            _ralmetraPlaybackService.SetupGet(x => x.JumpListEmptyStream).Returns(Observable.Empty<Unit>());
            _ralmetraPlaybackService.SetupGet(x => x.StateChangeStream).Returns(Observable.Empty<PlayerState>());
            _ralmetraPlaybackService.Setup(x => x.IsPlaying()).Returns(true);
            _ralmetraPlaybackService.Setup(x => x.Play()).Returns(Observable.Empty<Unit>());
            _tempFileDownloadService.SetupGet(x => x.DownloadedStream).Returns(Observable.Empty<TempFileResponse>());
        }

        /// <summary>
        /// With no connected Bluetooth device, the command flips the preferred view: Player becomes
        /// Cover and Cover becomes Player. The view model is never initialized here, so only
        /// construction and the command take part.
        /// </summary>
        [Test]
        [TestCase(PreferredPlayerView.Player, PreferredPlayerView.Cover)]
        [TestCase(PreferredPlayerView.Cover, PreferredPlayerView.Player)]
        public void ChangeDisplayViewTypeCommand_ShouldUpdatePreferredViewFromAudioSettings_WithNoBluetoothConnection(
            PreferredPlayerView currentViewType,
            PreferredPlayerView expectedViewType)
        {
            _audioSettings.Setup(x => x.PreferredView).Returns(currentViewType);
            // Option.None means no connected device info, the case this test covers.
            _bluetoothConnectionService.Setup(x => x.GetConnectedDeviceInfo()).Returns(Option.None<BluetoothConnectedDeviceInfo>());

            var viewModel = new PlayerViewModel(_container);
            viewModel.ChangeDisplayViewTypeCommand.Execute(null);

            // Exactly one update per execution, carrying the opposite view.
            _audioSettings.Verify(x => x.UpdatePreferredView(expectedViewType),
                Times.Once);
            
            Cleanup(viewModel, true);
        }

        /// <summary>
        /// A failed content load with this HTTP error must publish MaintenanceOnServerError and
        /// leave neither the loading flag nor the downloading flag set.
        /// </summary>
        [Test]
        public void Initialize_MaintenanceOnServerShouldBePublished_WhenMaintenanceErrorHasOccured()
        {
            Guid localPublicationId = Guid.NewGuid();
            bool wasPublished = false;
            ConfigureMocksForAudioPositionTests(localPublicationId, 0, 60, 120, 1);
            // Observable.Throw makes GetAudioContent fail on subscription with an HttpException
            // carrying code 555, instead of emitting an Option.
            _audioContentService.Setup(x => x.GetAudioContent(localPublicationId)).Returns(
                Observable.Throw<Option<AudioContentInfo>>(
                    new HttpException(
                        555,
                        "test"
                    )
                )
            );
            // Subscribed before the view model exists, so an event published during OnResume or
            // Initialize is seen; Take(1) ends the subscription after the first event.
            EventsHub.EventsStream<MaintenanceOnServerError>().Take(1).Subscribe(_ =>
            {
                wasPublished = true;
            });

            var viewModel = new PlayerViewModel(_container);
            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            // OnResume runs before Initialize in this test.
            viewModel.OnResume();
            viewModel.Initialize(navigationParams);

            // After the failure neither flag may be left on.
            Assert.IsFalse(viewModel.PlayerViewState.DownloadState.IsDownloading);
            Assert.IsFalse(viewModel.PlayerViewState.IsLoading);
            Assert.IsTrue(wasPublished);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// With the table of contents hidden, the close command navigates back with GoBack(true)
        /// exactly once and ShowToc stays false.
        /// </summary>
        [Test]
        public void CloseViewCommand_TocIsClosed_ClosesViewAfterGoBackNavigation()
        {
            var viewModel = new PlayerViewModel(_container);

            Assert.IsFalse(viewModel.ShowToc);

            viewModel.CloseViewCommand.Execute(null);

            Assert.IsFalse(viewModel.ShowToc);
            _nativeNavigationService.Verify(x => x.GoBack(true), Times.Once);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// With the table of contents shown, the close command hides it; this test checks only that
        /// GoBack(false) is never called.
        /// </summary>
        [Test]
        public void CloseViewCommand_TocWasOpened_ClosesTocAfterGoBackNavigation()
        {
            var viewModel = new PlayerViewModel(_container);

            Assert.IsFalse(viewModel.ShowToc);

            viewModel.ShowTableOfContentCommand.Execute(null);

            Assert.IsTrue(viewModel.ShowToc);

            viewModel.CloseViewCommand.Execute(null);

            Assert.IsFalse(viewModel.ShowToc);
            _nativeNavigationService.Verify(x => x.GoBack(false), Times.Never);
            Cleanup(viewModel, true);
        }

        /// <summary>
        /// A Downloading event for the current chapter, emitted during Initialize, must turn
        /// DownloadState.IsDownloading on.
        /// </summary>
        [Test]
        public void PlayerViewState_ShouldChangeToIsDownloading_WhenEventForCurrentAudioHasOccurredOnStream()
        {
            var localPublicationId = Guid.NewGuid();

            // mock path in order to not cancel emit of events
            _publicationFileService.Setup(x => x.GetAbsolutePathForAudioFile(It.IsAny<IAudioChapter>()))
                .Returns(string.Empty);
            // Each download-event test passes 1 as the fifth argument and false as the sixth; the
            // chapter below is built with file index 1 too.
            ConfigureMocksForAudioPositionTests(localPublicationId, 0, 60, 120, 1, false);
            // Observable.Return emits the single Downloading item when it is subscribed and then
            // completes. The sibling test differs only by FileIndex 2 and expects no change, so
            // the event is matched on that index. It cannot be matched on ids, because
            // CreateAudioChapter generates new ones on each read.
            _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(
                Observable.Return(
                    AudioFileDownloadItem
                        .Create(CreateAudioChapter(1).Object, AudioDownloadPriority.Medium)
                        .Downloading()
                )
            );

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);

            // A freshly built view model shows no download; the flag only changes once Initialize
            // has run.
            Assert.IsFalse(viewModel.PlayerViewState.DownloadState.IsDownloading);
            viewModel.Initialize(navigationParams);
            Assert.IsTrue(viewModel.PlayerViewState.DownloadState.IsDownloading);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// Identical to the previous test except that the chapter's FileIndex is 2, so
        /// IsDownloading must stay false.
        /// </summary>
        [Test]
        public void PlayerViewState_ShouldNotChangeToIsDownloading_WhenEventForDifferentAudioHasOccurredOnStream()
        {
            var localPublicationId = Guid.NewGuid();

            // mock path in order to not cancel emit of events
            _publicationFileService.Setup(x => x.GetAbsolutePathForAudioFile(It.IsAny<IAudioChapter>()))
                .Returns(string.Empty);
            ConfigureMocksForAudioPositionTests(localPublicationId, 0, 60, 120, 1, false);
            _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(
                Observable.Return(
                    AudioFileDownloadItem
                        .Create(CreateAudioChapter(2).Object, AudioDownloadPriority.Medium)
                        .Downloading()
                )
            );

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);

            Assert.IsFalse(viewModel.PlayerViewState.DownloadState.IsDownloading);
            viewModel.Initialize(navigationParams);
            Assert.IsFalse(viewModel.PlayerViewState.DownloadState.IsDownloading);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// A DownloadError event for file index 1 must set DownloadState.Error, an optional value,
        /// so HasValue is what the test checks.
        /// </summary>
        [Test]
        public void PlayerViewState_ShouldHaveError_WhenEventAboutErrorForCurrentAudioHasOccurredOnStream()
        {
            var localPublicationId = Guid.NewGuid();

            // mock path in order to not cancel emit of events
            _publicationFileService.Setup(x => x.GetAbsolutePathForAudioFile(It.IsAny<IAudioChapter>()))
                .Returns(string.Empty);
            ConfigureMocksForAudioPositionTests(localPublicationId, 0, 60, 120, 1, false);
            _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(
                Observable.Return(
                    AudioFileDownloadItem
                        .Create(CreateAudioChapter(1).Object, AudioDownloadPriority.Medium)
                        .DownloadError(AudioDownloadError.NoNetworkError)
                )
            );
            // For this test only, playback reports not playing; Cleanup sets IsPlaying back to
            // true before Destroy.
            _ralmetraPlaybackService.Setup(x => x.IsPlaying()).Returns(false);

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);

            Assert.IsTrue(viewModel.PlayerViewState.DownloadState.Error.HasValue);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// Same error event, but for FileIndex 2, so Error must stay empty.
        /// </summary>
        [Test]
        public void PlayerViewState_ShouldNotHaveError_WhenEventForDifferentAudioHasOccurredOnStream()
        {
            var localPublicationId = Guid.NewGuid();

            // mock path in order to not cancel emit of events
            _publicationFileService.Setup(x => x.GetAbsolutePathForAudioFile(It.IsAny<IAudioChapter>()))
                .Returns(string.Empty);
            ConfigureMocksForAudioPositionTests(localPublicationId, 0, 60, 120, 1, false);
            _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(
                Observable.Return(
                    AudioFileDownloadItem
                        .Create(CreateAudioChapter(2).Object, AudioDownloadPriority.Medium)
                        .DownloadError(AudioDownloadError.NoNetworkError)
                )
            );

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);

            Assert.IsFalse(viewModel.PlayerViewState.DownloadState.Error.HasValue);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// With the current chapter downloading and no error, the toggle button stops the download
        /// once. StopDownload returns a completed Task, so awaiting it finishes at once, and
        /// It.IsAny&lt;bool&gt; accepts either argument.
        /// </summary>
        [Test]
        public void ToggleDownloadButtonCommand_ShouldStopDownload_WhenPlayerViewStateHasNoError()
        {
            var localPublicationId = Guid.NewGuid();

            _publicationFileService.Setup(x => x.GetAbsolutePathForAudioFile(It.IsAny<IAudioChapter>()))
                .Returns(string.Empty);
            ConfigureMocksForAudioPositionTests(localPublicationId, 0, 60, 120, 1, false);
            _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(
                Observable.Return(
                    AudioFileDownloadItem
                        .Create(CreateAudioChapter(1).Object, AudioDownloadPriority.Medium)
                        .Downloading()
                )
            );
            _audioDownloadService.Setup(x => x.StopDownload(It.IsAny<bool>())).Returns(Task.CompletedTask);

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);
            viewModel.ToggleDownloadButtonCommand.Execute(null);

            _audioDownloadService.Verify(x => x.StopDownload(It.IsAny<bool>()), Times.Once);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// An audiobook with a linked ebook and an OpenReader switch action must publish
        /// SwitchToViewerRequest when NavigateToEbook runs.
        /// </summary>
        [Test]
        public void NavigateToEbook_ShouldPublishSwitchToViewerRequest_WhenPlayerWasInitializedWithAudiobookIdWithEbook()
        {
            var localPublicationId = Guid.NewGuid();
            var ebookId = Guid.NewGuid();
            var ebook = CreateEbook(ebookId, "test");
            // CreateAudiobook with Some(ebook) and true gives IsSynchrobook true because the
            // option has a value, HasEbookBoughtInUnlimited true, and IsUnlimited false.
            var audiobook = CreateAudiobook(localPublicationId, "test", Option.Some(ebook.Object), true);
            ConfigureMocksForNavigationToViewer(audiobook.Object, localPublicationId);

            // A loose mock returns defaults for anything not set up; here the user can read
            // unlimited content, has all-time access and is not a library user.
            var unlimitedInfoMock = new Mock<IUnlimitedInfo>(MockBehavior.Loose);
            unlimitedInfoMock.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfoMock.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.AllTime);
            unlimitedInfoMock.Setup(x => x.IsLibrary).Returns(false);
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(unlimitedInfoMock.Object);

            // Optional's Some with two type arguments builds a successful result whose error type
            // is string.
            _switchToReaderService.Setup(x => x.DetermineSwitchAction(It.IsAny<Guid>()))
                .Returns(Option.Some<SwitchToReaderResult, string>(SwitchToReaderResult.OpenReader(ebookId)));

            bool wasPublished = false;
            // Subscribed before Initialize and NavigateToEbook; the flag is read only after both
            // have returned.
            EventsHub.EventsStream<SwitchToViewerRequest>().Take(1)
                .Subscribe(_ => { wasPublished = true; });

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);
            // It.IsAny<bool>() called outside a setup just returns default(bool), so this call
            // passes false.
            viewModel.NavigateToEbook(It.IsAny<bool>());

            Assert.IsTrue(wasPublished);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// A BuyEbook switch action must lead to OpenEbookFromAudioInViewer rather than
        /// SwitchToViewerRequest.
        /// </summary>
        [Test]
        public void NavigateToEbook_ShouldOpenEbookFromAudioInViewer_WhenSwitchActionIsBuyInReader()
        {
            var localPublicationId = Guid.NewGuid();
            var ebook = CreateEbook(Guid.NewGuid(), "test");
            var audiobook = CreateAudiobook(localPublicationId, "test", Option.Some(ebook.Object), true);

            ConfigureMocksForNavigationToViewer(audiobook.Object, localPublicationId);

            var unlimitedInfoMock = new Mock<IUnlimitedInfo>(MockBehavior.Loose);
            unlimitedInfoMock.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfoMock.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.AllTime);
            unlimitedInfoMock.Setup(x => x.IsLibrary).Returns(false);
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(unlimitedInfoMock.Object);

            _switchToReaderService.Setup(x => x.DetermineSwitchAction(It.IsAny<Guid>()))
                .Returns(Option.Some<SwitchToReaderResult, string>(SwitchToReaderResult.BuyEbook(localPublicationId)));

            bool wasPublished = false;
            EventsHub.EventsStream<OpenEbookFromAudioInViewer>().Take(1)
                .Subscribe(_ => { wasPublished = true; });

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);
            viewModel.NavigateToEbook(It.IsAny<bool>());

            Assert.IsTrue(wasPublished);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// Uses SwitchToReaderResult.BuyEbook with the audiobook's own id as the switch action and
        /// expects OpenEbookFromAudioInViewer.
        /// </summary>
        [Test]
        public void NavigateToEbook_ShouldOpenEbookFromAudioInViewer_WhenSwitchActionIsDownloadInReader()
        {
            var localPublicationId = Guid.NewGuid();
            var ebook = CreateEbook(Guid.NewGuid(), "test");
            var audiobook = CreateAudiobook(localPublicationId, "test", Option.Some(ebook.Object), true);

            ConfigureMocksForNavigationToViewer(audiobook.Object, localPublicationId);

            var unlimitedInfoMock = new Mock<IUnlimitedInfo>(MockBehavior.Loose);
            unlimitedInfoMock.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfoMock.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.AllTime);
            unlimitedInfoMock.Setup(x => x.IsLibrary).Returns(false);
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(unlimitedInfoMock.Object);

            _switchToReaderService.Setup(x => x.DetermineSwitchAction(It.IsAny<Guid>()))
                .Returns(Option.Some<SwitchToReaderResult, string>(SwitchToReaderResult.BuyEbook(localPublicationId)));

            bool wasPublished = false;
            EventsHub.EventsStream<OpenEbookFromAudioInViewer>().Take(1)
                .Subscribe(_ => { wasPublished = true; });

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);
            viewModel.NavigateToEbook(It.IsAny<bool>());

            Assert.IsTrue(wasPublished);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// RestoreFromTrash carries both the audiobook id and the linked ebook id, with false as
        /// its third argument; the expected event is OpenEbookFromAudioInViewer.
        /// </summary>
        [Test]
        public void NavigateToEbook_ShouldOpenEbookFromAudioInViewer_WhenSwitchActionIsRestoreFromTrash()
        {
            var localPublicationId = Guid.NewGuid();
            var ebookId = Guid.NewGuid();
            var ebook = CreateEbook(ebookId, "test");
            var audiobook = CreateAudiobook(localPublicationId, "test", Option.Some(ebook.Object), true);

            ConfigureMocksForNavigationToViewer(audiobook.Object, localPublicationId);

            var unlimitedInfoMock = new Mock<IUnlimitedInfo>(MockBehavior.Loose);
            unlimitedInfoMock.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfoMock.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.AllTime);
            unlimitedInfoMock.Setup(x => x.IsLibrary).Returns(false);
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(unlimitedInfoMock.Object);

            _switchToReaderService.Setup(x => x.DetermineSwitchAction(It.IsAny<Guid>()))
                .Returns(Option.Some<SwitchToReaderResult, string>(
                    SwitchToReaderResult.RestoreFromTrash(localPublicationId, ebookId, false)));

            bool wasPublished = false;
            EventsHub.EventsStream<OpenEbookFromAudioInViewer>().Take(1)
                .Subscribe(_ => { wasPublished = true; });

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);
            viewModel.NavigateToEbook(It.IsAny<bool>());

            Assert.IsTrue(wasPublished);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// DetermineSwitchAction is not set up here. With openReaderOnFailure false, the test
        /// expects no OpenEbookFromAudioInViewer event and a single GoBack(true).
        /// </summary>
        [Test]
        public void NavigateToEbook_ShouldNotNavigateToReader_WhenOpenReaderOnFailureIsFalse()
        {
            var localPublicationId = Guid.NewGuid();
            var ebook = CreateEbook(Guid.NewGuid(), "test");
            var audiobook = CreateAudiobook(localPublicationId, "test", Option.Some(ebook.Object), true);

            ConfigureMocksForNavigationToViewer(audiobook.Object, localPublicationId);

            var unlimitedInfoMock = new Mock<IUnlimitedInfo>(MockBehavior.Loose);
            unlimitedInfoMock.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfoMock.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.AllTime);
            unlimitedInfoMock.Setup(x => x.IsLibrary).Returns(false);
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(unlimitedInfoMock.Object);

            bool wasPublished = false;
            // "using var" disposes the subscription when the method ends, so it does not outlive
            // the test when, as expected, no event arrives to end Take(1).
            using var subscription = EventsHub.EventsStream<OpenEbookFromAudioInViewer>().Take(1)
                .Subscribe(_ => { wasPublished = true; });

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId, openReaderOnFailure: false);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);
            // true is passed explicitly here, while the tests above pass It.IsAny, which is false.
            viewModel.NavigateToEbook(true);

            Assert.IsFalse(wasPublished);
            _nativeNavigationService.Verify(x => x.GoBack(true), Times.Once);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// Same failure path for an audiobook that is not a synchrobook: the mode must be reset, no
        /// reader event may appear, and the view must go back.
        /// </summary>
        [Test]
        public void
            NavigateToEbook_ShouldResetModeForEbook_WhenOpenReaderOnFailureIsFalseEbookIsNotSynchrobook()
        {
            var localPublicationId = Guid.NewGuid();
            var ebook = CreateEbook(Guid.NewGuid(), "test");
            var audiobook = CreateAudiobook(localPublicationId, "test", Option.Some(ebook.Object), true);

            ConfigureMocksForNavigationToViewer(audiobook.Object, localPublicationId);

            // Overrides the true that CreateAudiobook set. Moq uses the latest setup, and only
            // audiobook.Object was handed to the helper above, so the override is visible through
            // it.
            audiobook.Setup(x => x.IsSynchrobook).Returns(false);
            audiobook.Setup(x => x.ResetMode());

            var unlimitedInfoMock = new Mock<IUnlimitedInfo>(MockBehavior.Loose);
            unlimitedInfoMock.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfoMock.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.AllTime);
            unlimitedInfoMock.Setup(x => x.IsLibrary).Returns(false);
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(unlimitedInfoMock.Object);

            bool wasPublished = false;
            using var subscription = EventsHub.EventsStream<OpenEbookFromAudioInViewer>().Take(1)
                .Subscribe(_ => { wasPublished = true; });

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId, openReaderOnFailure: false);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);
            viewModel.NavigateToEbook(true);

            Assert.IsFalse(wasPublished);
            // Verify without Times means ResetMode must have been called at least once.
            audiobook.Verify(x => x.ResetMode());
            _nativeNavigationService.Verify(x => x.GoBack(true), Times.Once);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// The publication is the ebook itself, with the same id as the navigation parameter.
        /// CanReadUnlimited is not set up, so the loose mock returns false, yet OpenReader must
        /// still lead to SwitchToViewerRequest.
        /// </summary>
        [Test]
        public void NavigateToEbook_ShouldCallNavigateToViewer_WhenPlayerWasInitializedWithEbookId()
        {
            var localPublicationId = Guid.NewGuid();
            var ebook = CreateEbook(localPublicationId, "test");

            ConfigureMocksForNavigationToViewer(ebook.Object, localPublicationId);

            var unlimitedInfoMock = new Mock<IUnlimitedInfo>(MockBehavior.Loose);
            unlimitedInfoMock.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.AllTime);
            unlimitedInfoMock.Setup(x => x.IsLibrary).Returns(false);
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(unlimitedInfoMock.Object);

            _switchToReaderService.Setup(x => x.DetermineSwitchAction(It.IsAny<Guid>()))
                .Returns(Option.Some<SwitchToReaderResult, string>(SwitchToReaderResult.OpenReader(localPublicationId)));


            bool wasPublished = false;
            EventsHub.EventsStream<SwitchToViewerRequest>().Take(1)
                .Subscribe(_ => { wasPublished = true; });

            var navigationParams = CreateAudiobookNavigationParameters(localPublicationId);
            var viewModel = new PlayerViewModel(_container);
            viewModel.Initialize(navigationParams);
            viewModel.NavigateToEbook(It.IsAny<bool>());

            Assert.IsTrue(wasPublished);

            Cleanup(viewModel, true);
        }

        /// <summary>
        /// Loose IEbook mock marked as an ebook (not audio) that is also a synchrobook, has content
        /// on the shelf, is unlimited and has RemoteId 200. SwitchedToAudioMode and ResetMode are
        /// set up as calls that do nothing.
        /// </summary>
        private static Mock<IEbook> CreateEbook(Guid id, string title)
        {
            var ebook = new Mock<IEbook>(MockBehavior.Loose);
            ebook.Setup(x => x.LocalId).Returns(id);
            ebook.Setup(x => x.IsEbook).Returns(true);
            ebook.Setup(x => x.IsAudio).Returns(false);
            ebook.Setup(x => x.IsSynchrobook).Returns(true);
            ebook.Setup(x => x.HasEbookContentOnShelf).Returns(true);
            ebook.Setup(x => x.Title).Returns(title);
            ebook.Setup(x => x.SwitchedToAudioMode());
            ebook.Setup(x => x.ResetMode());
            ebook.Setup(x => x.IsUnlimited).Returns(true);
            ebook.Setup(x => x.RemoteId).Returns(200L);
            return ebook;
        }

        /// <summary>
        /// Loose IAudiobook mock. IsSynchrobook follows whether ebook has a value, and IsUnlimited
        /// is the negation of hasEbookBoughtInUnlimited. Every caller here passes true, which gives
        /// HasEbookBoughtInUnlimited true and IsUnlimited false. RemoteId 100 keeps it apart from
        /// the ebook's 200.
        /// </summary>
        private static Mock<IAudiobook> CreateAudiobook(
            Guid id, string title, Option<IEbook> ebook, bool hasEbookBoughtInUnlimited)
        {
            var audiobook = new Mock<IAudiobook>(MockBehavior.Loose);
            audiobook.Setup(x => x.IsEbook).Returns(false);
            audiobook.Setup(x => x.IsAudio).Returns(true);
            audiobook.Setup(x => x.HasEbookContentOnShelf).Returns(true);
            audiobook.Setup(x => x.Title).Returns(title);
            audiobook.Setup(x => x.LocalId).Returns(id);
            audiobook.Setup(x => x.SwitchedToAudioMode());
            audiobook.Setup(x => x.ResetMode());
            audiobook.Setup(x => x.HasEbookBoughtInUnlimited).Returns(hasEbookBoughtInUnlimited);
            audiobook.Setup(x => x.LinkedEbook).Returns(ebook);
            audiobook.Setup(x => x.IsSynchrobook).Returns(ebook.HasValue);
            audiobook.Setup(x => x.IsUnlimited).Returns(!hasEbookBoughtInUnlimited);
            audiobook.Setup(x => x.RemoteId).Returns(100L);
            return audiobook;
        }

        /// <summary>
        /// Chapter for download events: size 1, an owning audiobook with RemoteId 1, and the given
        /// fileIndex, which is the only value that differs between callers.
        /// </summary>
        private static Mock<IAudioChapter> CreateAudioChapter(int fileIndex)
        {
            var audioChapter = new Mock<IAudioChapter>(MockBehavior.Loose);
            var audiobookMock = new Mock<IAudiobook>(MockBehavior.Loose);
            audiobookMock.Setup(x => x.RemoteId).Returns(1);
            // Returns(Guid.NewGuid) passes the method as a factory, so each read of LocalId yields
            // a new Guid and two reads never match.
            audiobookMock.Setup(x => x.LocalId).Returns(Guid.NewGuid);
            audioChapter.Setup(x => x.LocalId).Returns(Guid.NewGuid);
            audioChapter.Setup(x => x.Audiobook).Returns(audiobookMock.Object);
            audioChapter.Setup(x => x.Size).Returns(1);
            audioChapter.Setup(x => x.FileIndex).Returns(fileIndex);

            return audioChapter;
        }

        /// <summary>
        /// Ends a test: optionally closes the view without syncing, then destroys the view model.
        /// closeWithoutSync defaults to false, so the two toggle tests and the first audiobook
        /// playback test go straight to Destroy.
        /// </summary>
        private void Cleanup(PlayerViewModel viewModel, bool closeWithoutSync = false)
        {
            if (closeWithoutSync)
                viewModel.CloseViewWithoutSync();

            // These setups run after the test body, so they replace any test-specific IsPlaying
            // value, because Moq uses the latest matching setup. Destroy then runs with playback
            // reported as playing and StopAndClear set up.
            _ralmetraPlaybackService.Setup(x => x.IsPlaying()).Returns(true);
            _ralmetraPlaybackService.Setup(x => x.StopAndClear());
            viewModel.Destroy();
        }
    }
}
