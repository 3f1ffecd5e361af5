/*
 * Tests the construction of the audio-not-ready service against a dependency container made of
 * loose mocks. Before each test, SetUp builds the mocks, registers them as constants in a fresh
 * DryIoc adapter and installs that adapter as the global IoC container. The constructor test then
 * passes null for all six parameters and expects an ArgumentNullException. The CreateDownloadInfo
 * helper builds a finished download entry for one mocked chapter.
 */
using Ralmetra.Car;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Player;
using Moq;
using NUnit.Framework;
using Optional;
using System;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Car
{
    [TestFixture]
    public class AudioNotReadyServiceTests
    {
        /// <summary>
        /// The shared immediate provider is registered into the container and initialised again in
        /// SetUp before each test.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        private Mock<IAudioDownloadService> _audioDownloadService = null!;
        private Mock<IRalmetraPlaybackService> _ralmetraPlaybackService = null!;
        private Mock<IRealmFactory> _realmFactory = null!;
        private Mock<IConnectivity> _connectivity = null!;
        private Mock<IGsmPermissionService> _gsmPermissionService = null!;
        private Mock<IPublicationFileService> _publicationFileService = null!;
        private Mock<ICarAvailabilityService> _carAvailabilityService = null!;
        private Mock<IAudioAutoDownloadService> _audioAutoDownloadService = null!;

        private IContainer _container = null!;

        /// <summary>
        /// Builds a finished DownloadInfo for one chapter with file index 0 and size 123, whose
        /// audiobook has remote id 123, wrapped as a High priority AudioFileDownloadItem.
        /// </summary>
        private static DownloadInfo<AudioDownloadError, AudioFileDownloadItem> CreateDownloadInfo()
        {
            // SetupAllProperties makes every property keep values assigned to it, and the explicit
            // Setup calls below then fix the getters that matter.
            Mock<IAudioChapter> audioChapter = new Mock<IAudioChapter>(MockBehavior.Loose).SetupAllProperties();
            Mock<IAudiobook> audiobook = new Mock<IAudiobook>(MockBehavior.Loose).SetupAllProperties();
            audiobook.Setup(x => x.RemoteId).Returns(123);
            // Returns gets the Guid.NewGuid method group, so Moq calls it on each read and every
            // access to LocalId gives a different Guid.
            audiobook.Setup(x => x.LocalId).Returns(Guid.NewGuid);
            audioChapter.Setup(x => x.FileIndex).Returns(0);
            audioChapter.Setup(x => x.Size).Returns(123);
            audioChapter.Setup(x => x.Audiobook).Returns(audiobook.Object);
            return AudioFileDownloadItem.Create(audioChapter.Object, AudioDownloadPriority.High)
                .Finished<AudioDownloadError, AudioFileDownloadItem>();
        }

        private static AudioNotReadyNotification CreateAudioNotReadyNotification()
            => default;

        [SetUp]
        public void SetUp()
        {
            // The provider is a static instance shared by all tests, so it is initialised here
            // before it is registered again.
            _schedule.Init(true);
            _audioDownloadService = new Mock<IAudioDownloadService>(MockBehavior.Loose).SetupAllProperties();
            _ralmetraPlaybackService = new Mock<IRalmetraPlaybackService>(MockBehavior.Loose).SetupAllProperties();
            _realmFactory = new Mock<IRealmFactory>(MockBehavior.Loose).SetupAllProperties();
            _connectivity = new Mock<IConnectivity>(MockBehavior.Loose).SetupAllProperties();
            // A loose mock would give null for this observable property, so it is set to an empty
            // stream that completes at once without values.
            _connectivity.Setup(x => x.ConnectivityChangedStream).Returns(Observable.Empty<NetworkConnectionInfo>());
            _gsmPermissionService = new Mock<IGsmPermissionService>(MockBehavior.Loose).SetupAllProperties();
            _publicationFileService = new Mock<IPublicationFileService>(MockBehavior.Loose).SetupAllProperties();
            _carAvailabilityService = new Mock<ICarAvailabilityService>(MockBehavior.Loose).SetupAllProperties();
            _audioAutoDownloadService = new Mock<IAudioAutoDownloadService>(MockBehavior.Loose).SetupAllProperties();

            // Each test gets a new container holding only this test's mocks, and all registrations
            // are made before it is installed globally.
            _container = new DryIocAdapter();
            _container.RegisterConstant(_schedule);
            _container.RegisterConstant(_audioDownloadService.Object);
            _container.RegisterConstant(_ralmetraPlaybackService.Object);
            _container.RegisterConstant(_realmFactory.Object);
            _container.RegisterConstant(_connectivity.Object);
            _container.RegisterConstant(_gsmPermissionService.Object);
            _container.RegisterConstant(_publicationFileService.Object);
            _container.RegisterConstant(_carAvailabilityService.Object);
            _container.RegisterConstant(_audioAutoDownloadService.Object);
            IoCContainer.ConfigureContainer(_container);
        }

        [Test]
        public void Constructor_ParameterIsNull_ThrowsArgumentNullException()
        {
            // All six arguments are null, so the test only proves that at least one argument is
            // checked.
            Assert.Throws<ArgumentNullException>(() => new TestAudioNotReadyService(null, null, null, null, null, null));
        }
    }
}
