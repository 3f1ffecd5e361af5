/*
 * Tests for the cover service built by CoverService.Create from a DryIoc container in which every
 * collaborator is a Moq mock except the realm factory, which is built on a fake realm config. Each
 * test sets up the file-service and download-service mocks, calls one retrieval overload or
 * Import, and checks whether the result is local, a placeholder or empty. Other tests check that
 * null or empty arguments throw. SetUp registers all dependencies before creating the service and
 * opening a realm, and TearDown disposes that realm and then its config.
 */
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Temp;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Publication;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Linq;
using System;
using Realms;
using DevicePlatform = Microsoft.Maui.Devices.DevicePlatform;

namespace Ralmetra.Tests.Publication
{
    /// <summary>
    /// SetUp runs before every test and rebuilds all mocks, the container and the realm, so setups
    /// from one test never reach another.
    /// </summary>
    [TestFixture]
    public class CoverServiceTests
    {
        /// <summary>
        /// Its existence checks and path getters decide whether a retrieval yields a local cover or
        /// falls through to placeholder, none or download.
        /// </summary>
        private Mock<IPublicationFileService> _fileService;

        /// <summary>
        /// Tests verify that EnqueueMiniature or EnqueuePlaybackCover is called on this mock when
        /// the cover file is missing.
        /// </summary>
        private Mock<ICoverDownloadService> _downloadService;

        private Mock<ITempFileDownloadService> _tempFileDownloadService;

        private Mock<IDeviceInfo> _deviceInfo;

        private Mock<ICoverConverter> _coverConverter;

        private Mock<IExtendedStorageManager> _storageManager;

        private Mock<IPublicationRepository> _publicationRepository;
        private Mock<IPublication> _publication;

        private IContainer _container;
        /// <summary>
        /// A real factory over the fake config, registered as a constant rather than as a mock.
        /// </summary>
        private IRealmFactory _realmFactory;

        private ICoverService _sut;
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;

        [SetUp]
        public void SetUp()
        {
            _container = new DryIocAdapter();
            // SetupAllProperties makes these mocks keep values assigned to their properties
            // instead of returning defaults on every read.
            _fileService = new Mock<IPublicationFileService>().SetupAllProperties();
            _downloadService = new Mock<ICoverDownloadService>().SetupAllProperties();
            _tempFileDownloadService = new Mock<ITempFileDownloadService>().SetupAllProperties();
            _deviceInfo = new Mock<IDeviceInfo>().SetupAllProperties();
            // These three are loose mocks without property tracking, so any member not set up
            // returns its default value.
            _coverConverter = new Mock<ICoverConverter>();
            _storageManager = new Mock<IExtendedStorageManager>();
            _fakeRealmConfig = new FakeRealmConfig();
            _realmFactory = RealmFactory.Create(_fakeRealmConfig);
            _publicationRepository = new Mock<IPublicationRepository>();
            _publication = new Mock<IPublication>();

            // Each factory lambda returns the same mock instance on every resolve, so setups made
            // inside a test still apply to whatever the service resolved earlier.
            _container.RegisterType<IPublicationFileService>(() => _fileService.Object);
            _container.RegisterType<ICoverDownloadService>(() => _downloadService.Object);
            _container.RegisterType<ITempFileDownloadService>(() => _tempFileDownloadService.Object);
            _container.RegisterType<IDeviceInfo>(() => _deviceInfo.Object);
            _container.RegisterType<ICoverConverter>(() => _coverConverter.Object);
            _container.RegisterType<IExtendedStorageManager>(() => _storageManager.Object);
            _container.RegisterType<IPublicationRepository>(() => _publicationRepository.Object);
            // RegisterConstant registers the already-built factory instance rather than a lambda.
            _container.RegisterConstant<IRealmFactory>(_realmFactory);

            // All registrations come before this call, so any dependency Create resolves from the
            // container is already present.
            _sut = CoverService.Create(_container);
            IoCContainer.ConfigureContainer(_container);
            // The realm stays open for the whole test and is disposed in TearDown.
            _realm = _realmFactory.GetInstance();
        }

        [TearDown]
        public void TearDown()
        {
            // The realm is disposed before the fake config it was opened from.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        /// <summary>
        /// The cast selects the IPublication overload, because RetrieveCover is also overloaded for
        /// IAudioSampleModel, which would make a bare null ambiguous.
        /// </summary>
        [Test]
        public void RetrieveCover_For_Publication_Throws_When_Publication_Is_Null()
        {
            // Arrange & Act & Assert
            Assert.Throws<ArgumentNullException>(() => _sut.RetrieveCover((IPublication)null));
        }

        [Test]
        public void RetrieveCover_For_Publication_Returns_Placeholder_When_CoverUrl_Is_None()
        {
            // Arrange
            var publication = new Mock<IPublication>();
            // An empty option stands for a publication with no remote cover at all, and the
            // expected result is a placeholder.
            publication.SetupGet(x => x.CoverUrl).Returns(Option.None<string>());

            // Act & Assert
            Assert.IsTrue(_sut.RetrieveCover(publication.Object).IsPlaceholder());
        }

        [Test]
        public void RetrieveCover_For_Publication_Returns_LocalCover_When_CoverFileExists()
        {
            // Arrange
            var coverPath = "cover.jpg";

            var publication = new Mock<IPublication>();
            publication.SetupGet(x => x.CoverUrl).Returns(Option.Some(coverPath));
            // Moq matches these setups on the exact publication.Object reference, so the service
            // must pass that same instance to the file service.
            _fileService.Setup(x => x.CoverFileExists(publication.Object)).Returns(true);
            _fileService.Setup(x => x.GetCoverAbsolutePath(publication.Object)).Returns(coverPath);
            // The ToString method group is passed as a value factory, so every read of
            // RuntimePlatform calls DevicePlatform.Android.ToString() at that moment.
            _deviceInfo.Setup(x => x.RuntimePlatform).Returns(DevicePlatform.Android.ToString);

            // Act
            PublicationCover? actual = _sut.RetrieveCover(publication.Object);

            // Assert
            Assert.IsTrue(actual.IsLocal());
            Assert.AreEqual(actual.Path, coverPath);
        }

        [Test]
        public void RetrieveCover_For_Publication_When_CoverFileNotExists_Enqueue_Cover_For_Download_And_Returns_Placeholder()
        {
            // Arrange
            var coverPath = "cover.jpg";

            var publication = new Mock<IPublication>();
            publication.SetupGet(x => x.CoverUrl).Returns(Option.Some(coverPath));
            _fileService.Setup(x => x.CoverFileExists(publication.Object)).Returns(false);
            // A setup with no Returns only makes the void call match; the Verify below is what the
            // test actually asserts.
            _downloadService.Setup(x => x.EnqueueMiniature(publication.Object));

            // Act
            PublicationCover? actual = _sut.RetrieveCover(publication.Object);

            // Assert
            Assert.IsTrue(actual.IsPlaceholder());
            // Verify passes if EnqueueMiniature was called at least once with this publication
            // during RetrieveCover.
            _downloadService.Verify(x => x.EnqueueMiniature(publication.Object));
        }

        [Test]
        public void RetrieveCover_For_AudioSample_Throws_When_Sample_Is_Null()
        {
            // Arrange & Act & Assert
            Assert.Throws<ArgumentNullException>(() => _sut.RetrieveCover((IAudioSampleModel)null));
        }

        [Test]
        public void RetrieveCover_For_AudioSample_Returns_LocalCover_When_CoverFileExists()
        {
            // Arrange
            var coverPath = "cover.jpg";

            var audioSample = new Mock<IAudioSampleModel>();
            // The URI ends with the same file name, but the returned path comes from the
            // GetCoverAbsolutePath mock, not from the URI.
            audioSample.SetupGet(x => x.CoverUri).Returns(new Uri("http://covers.example/" + coverPath));
            _fileService.Setup(x => x.CoverFileExists(audioSample.Object)).Returns(true);
            _fileService.Setup(x => x.GetCoverAbsolutePath(audioSample.Object)).Returns(coverPath);

            // Act
            PublicationCover? actual = _sut.RetrieveCover(audioSample.Object);

            // Assert
            Assert.IsTrue(actual.IsLocal());
            Assert.AreEqual(actual.Path, coverPath);
        }

        [Test]
        public void RetrieveSmallCover_Throws_When_Publication_Is_Null()
        {
            // Arrange & Act & Assert
            Assert.Throws<ArgumentNullException>(() => _sut.RetrieveSmallCover(null));
        }

        [Test]
        public void RetrieveSmallCover_Returns_None_When_PathToSmallCover_Returns_None()
        {
            // Arrange
            var sample = new Mock<IAudioSampleModel>();
            // When the file service has no small-cover path, the service is expected to return an
            // empty option rather than a placeholder.
            _fileService.Setup(x => x.GetPathToSmallCover(sample.Object)).Returns(Option.None<string>());

            // Act & Assert
            Assert.IsFalse(_sut.RetrieveSmallCover(sample.Object).HasValue);
        }

        [Test]
        public void RetrievePlaybackCover_Throws_When_Publication_Is_Null()
        {
            // Arrange & Act & Assert
            Assert.Throws<ArgumentNullException>(() => _sut.RetrievePlaybackCover(null));
        }

        [Test]
        public void RetrievePlaybackCover_Returns_None_When_PlaybackCoverUrl_Is_None()
        {
            // Arrange
            var publication = new Mock<IPublication>();
            // Unlike RetrieveCover, a missing playback cover URL gives an empty option, not a
            // placeholder.
            publication.SetupGet(x => x.PlaybackCoverUrl).Returns(Option.None<string>());

            // Act & Assert
            Assert.IsFalse(_sut.RetrievePlaybackCover(publication.Object).HasValue);
        }

        [Test]
        public void RetrievePlaybackCover_For_Publication_Returns_LocalCover_When_PlaybackCoverFileExists()
        {
            // Arrange
            var coverPath = "cover.jpg";

            var publication = new Mock<IPublication>();
            publication.SetupGet(x => x.PlaybackCoverUrl).Returns(Option.Some(coverPath));
            // The playback cover has its own existence check and path getter, separate from the
            // regular cover's.
            _fileService.Setup(x => x.PlaybackCoverFileExists(publication.Object)).Returns(true);
            _fileService.Setup(x => x.GetPlaybackCoverAbsolutePath(publication.Object)).Returns(coverPath);

            // Act
            Option<PublicationCover> actual = _sut.RetrievePlaybackCover(publication.Object);

            // Assert
            Assert.IsTrue(actual.HasValue);
            // Where keeps the value only if the predicate holds, so HasValue here checks IsLocal
            // on the contained cover.
            Assert.IsTrue(actual.Where(x => x.IsLocal()).HasValue);
            // Same check for the path: it must equal the value returned by
            // GetPlaybackCoverAbsolutePath.
            Assert.IsTrue(actual.Where(x => x.Path == coverPath).HasValue);
        }

        [Test]
        public void RetrievePlaybackCover_For_Publication_When_CoverFileNotExists_Enqueue_Cover_For_Download_And_Returns_None()
        {
            // Arrange
            var coverPath = "cover.jpg";

            var publication = new Mock<IPublication>();
            publication.SetupGet(x => x.PlaybackCoverUrl).Returns(Option.Some(coverPath));
            _fileService.Setup(x => x.PlaybackCoverFileExists(publication.Object)).Returns(false);
            // It.IsAny<bool>() used outside a matcher just evaluates to false, so the mock's
            // EnqueuePlaybackCover returns false.
            _downloadService.Setup(x => x.EnqueuePlaybackCover(publication.Object)).Returns(It.IsAny<bool>());

            // Act
            Option<PublicationCover> actual = _sut.RetrievePlaybackCover(publication.Object);

            // Assert
            Assert.IsFalse(actual.HasValue);
            // Even with the cover missing and the enqueue call returning false, the result is
            // empty and the enqueue call must still have happened.
            _downloadService.Verify(x => x.EnqueuePlaybackCover(publication.Object));
        }

        /// <summary>
        /// ThrowsAsync awaits the task and requires the exact exception type, so a null src must
        /// raise ArgumentException itself, not a subclass such as ArgumentNullException.
        /// </summary>
        [Test]
        public void Import_ThrowsArgumentException_WhenSrcIsNull()
        {
            // Act & Assert
            Assert.ThrowsAsync<ArgumentException>(() => _sut.Import(null, "temp", Guid.NewGuid()));
        }

        [Test]
        public void Import_ThrowsArgumentException_WhenSrcIsEmpty()
        {
            // Act & Assert
            Assert.ThrowsAsync<ArgumentException>(() => _sut.Import(string.Empty, "temp", Guid.NewGuid()));
        }

        /// <summary>
        /// Import validates dest the same way, with src given a non-empty value so only dest can
        /// trigger the exception.
        /// </summary>
        [Test]
        public void Import_ThrowsArgumentException_WhenDestIsNull()
        {
            // Act & Assert
            Assert.ThrowsAsync<ArgumentException>(() => _sut.Import("temp", null, Guid.NewGuid()));
        }

        [Test]
        public void Import_ThrowsArgumentException_WhenDestIsEmpty()
        {
            // Act & Assert
            Assert.ThrowsAsync<ArgumentException>(() => _sut.Import("temp", string.Empty, Guid.NewGuid()));
        }

        /// <summary>
        /// It.IsAny&lt;long&gt;() outside a setup yields 0, so the call passes id 0 with a null
        /// URI, and the null URI alone must cause the ArgumentNullException.
        /// </summary>
        [Test]
        public void RetrieveTempCover_ThrowsANE_CoverUrlIsNull()
        {
            // Act & Assert
            Assert.Throws<ArgumentNullException>(() => _sut.RetrieveTempCover(It.IsAny<long>(), null));
        }

        [Test]
        public void RetrieveTempCover_ReturnsLocalCover_WhenCoverTempFileExists()
        {
            // Arrange
            Uri uri = new("https://cover.jpg");
            // The setup matches any id, so the id 1 passed below hits both the existence check and
            // the path getter.
            _fileService.Setup(x => x.CoverTempFileExists(It.IsAny<long>())).Returns(true);
            _fileService.Setup(x => x.GetTempCoverAbsolutePath(It.IsAny<long>())).Returns("cover.jpg");

            // Act
            var cover = _sut.RetrieveTempCover(1, uri);

            // Assert
            Assert.IsTrue(cover.IsLocal());
            // The returned path must be the exact string given by GetTempCoverAbsolutePath.
            Assert.IsTrue(cover.Path == "cover.jpg");
        }
    }
}
