/*
 * Unit tests for AudioContentService. Each test builds a DryIoc container of Strict Moq mocks plus
 * a Realm from a fake configuration, then constructs the service from that container. SetUp runs
 * before every test and rebuilds every mock and registration, so setups from one test never reach
 * the next. TearDown disposes the realm and then its configuration. The tests cover whether a
 * mapping is downloaded, whether synchrobooks are connected, which lector content info is
 * reported, and how purchase failures surface. Each test checks a returned AudioContentInfo value,
 * a thrown exception type, or how many times a mocked call was made.
 */
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Writer;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Epub.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Configuration;
using Ralmetra.Mobile.Domain.Exceptions;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Publications;
using Ralmetra.Mobile.Sync.Publications.Audio;
using Ralmetra.Mobile.Sync.Web;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.Utils.Http;
using Ralmetra.Player;
using Microsoft.Reactive.Testing;
using Moq;
using Moq.Language;
using Moq.Language.Flow;
using Newtonsoft.Json;
using NUnit.Framework;
using NUnit.Framework.Internal;
using Realms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Ralmetra.Tests.Player
{
    [TestFixture]
    public partial class AudioContentServiceTest
    {
        /// <summary>
        /// Container that every test passes to the AudioContentService constructor; SetUp fills it
        /// with each mock's Object as a constant, so the service resolves exactly the instances
        /// whose setups the test controls.
        /// </summary>
        private IContainer _container;

        /// <summary>
        /// Backs the Realm factory for one test and is disposed in TearDown only after the realm
        /// opened from it.
        /// </summary>
        private FakeRealmConfig _fakeRealmConfig;

        /// <summary>
        /// Realm opened from the factory after the container is configured; it must be disposed
        /// before _fakeRealmConfig.
        /// </summary>
        private Realm _realm;

        /// <summary>
        /// Created per test from _fakeRealmConfig; the same instance is registered in the container
        /// and used to open _realm.
        /// </summary>
        private IRealmFactory _realmFactory;

        /// <summary>
        /// The repository, client and service mocks below are all Strict, so any method call
        /// without a matching setup throws a MockException instead of returning a default value.
        /// </summary>
        private Mock<IReadRepository<IAudioChapter>> _readRepository;

        private Mock<IWriteRepository<IAudioChapter>> _writeRepository;

        private Mock<IAudioWebClient> _audioWebClient;

        private Mock<IPublicationFileService> _fileService;

        private Mock<IAudioAutoDownloadService> _autoDownloadService;
        
        private Mock<ISynchrobookService> _synchrobookService;

        private Mock<IPublicationContentService> _publicationContentService;

        private Mock<IAudioFileNotificationController> _audioFileNotificationController;

        /// <summary>
        /// Registered under IPublicationNotificationController, the interface type of this mock.
        /// </summary>
        private Mock<IPublicationNotificationController> _audioChapterNotificationController;

        private Mock<IAudioVoiceRepository> _audioVoiceRepository;

        private Mock<IReadRepository<IPublication>> _publicationReadRepository;

        private Mock<IPublicationRepository> _publicationRepository;

        private Mock<ISyncManager> _syncManager;

        private Mock<IBuyHandler> _buyHandler;

        /// <summary>
        /// Shared audiobook mock exposing only RemoteId and LocalId; tests that need other members
        /// build their own audiobook with CreateAudiobook or a new Mock.
        /// </summary>
        private Mock<IAudiobook> _audiobook;

        /// <summary>
        /// Remote id of the shared _audiobook mock, set to 123123 in SetUp; CreateAudiobook uses
        /// remote id 1 instead.
        /// </summary>
        private long _audiobookRemoteId;

        /// <summary>
        /// Fresh Guid per test; several tests pass it both to CreateAudiobook and to the service so
        /// the two ids are equal.
        /// </summary>
        private Guid _audioBookLocalId;

        [SetUp]
        public void SetUp()
        {
            // A new container per test keeps the registrations of one test out of the next.
            _container = new DryIocAdapter();

            // Strict behaviour makes an unexpected repository call surface as an exception from
            // inside the service call being tested.
            _readRepository = new Mock<IReadRepository<IAudioChapter>>(MockBehavior.Strict);
            _writeRepository = new Mock<IWriteRepository<IAudioChapter>>(MockBehavior.Strict);
            _audioWebClient = new Mock<IAudioWebClient>(MockBehavior.Strict);
            // SetupAllProperties gives each property of the web client a backing value, so reading
            // or writing properties does not trip the Strict behaviour; methods still need
            // explicit setups.
            _audioWebClient
                .SetupAllProperties();
            
            _fileService = new Mock<IPublicationFileService>(MockBehavior.Strict);
            _fileService
                .SetupAllProperties();
            
            _autoDownloadService = new Mock<IAudioAutoDownloadService>(MockBehavior.Strict);
            _autoDownloadService
                .SetupAllProperties();
            
            // Unlike most mocks here, the synchrobook service gets no SetupAllProperties; some
            // tests add a ConnectSynchrobooks setup themselves.
            _synchrobookService = new Mock<ISynchrobookService>(MockBehavior.Strict);
            
            _publicationContentService = new Mock<IPublicationContentService>(MockBehavior.Strict);
            _publicationContentService
                .SetupAllProperties();
            
            _audioFileNotificationController = new Mock<IAudioFileNotificationController>(MockBehavior.Strict);
            _audioFileNotificationController
                .SetupAllProperties();
            
            _audioChapterNotificationController = new Mock<IPublicationNotificationController>(MockBehavior.Strict);
            _audioChapterNotificationController
                .SetupAllProperties();
            
            _audioVoiceRepository = new Mock<IAudioVoiceRepository>(MockBehavior.Strict);
            _audioVoiceRepository
                .SetupAllProperties();
            
            _publicationReadRepository = new Mock<IReadRepository<IPublication>>(MockBehavior.Strict);
            _publicationReadRepository
                .SetupAllProperties();
            
            _publicationRepository = new Mock<IPublicationRepository>(MockBehavior.Strict);
            _publicationRepository
                .SetupAllProperties();

            // The sync manager and buy handler also get no property setups; the buy tests set up
            // StartTransaction directly.
            _syncManager = new Mock<ISyncManager>(MockBehavior.Strict);

            _buyHandler = new Mock<IBuyHandler>(MockBehavior.Strict);

            // The factory is built from the fake configuration and is the single source of Realm
            // instances for both the container and _realm.
            _fakeRealmConfig = new FakeRealmConfig();
            _realmFactory = RealmFactory.Create(_fakeRealmConfig);

            // Each mock is registered by its Object under the interface type, so a resolution of
            // that interface yields the test's mock.
            _container.RegisterConstant<IRealmFactory>(_realmFactory);

            _container.RegisterConstant<IReadRepository<IAudioChapter>>(_readRepository.Object);

            _container.RegisterConstant<IWriteRepository<IAudioChapter>>(_writeRepository.Object);

            _container.RegisterConstant<IAudioWebClient>(_audioWebClient.Object);

            _container.RegisterConstant<IPublicationFileService>(_fileService.Object);

            _container.RegisterConstant<IAudioAutoDownloadService>(_autoDownloadService.Object);

            _container.RegisterConstant<ISynchrobookService>(_synchrobookService.Object);

            _container.RegisterConstant<IPublicationContentService>(_publicationContentService.Object);

            _container.RegisterConstant<IAudioFileNotificationController>(_audioFileNotificationController.Object);

            _container.RegisterConstant<IPublicationNotificationController>(_audioChapterNotificationController.Object);

            _container.RegisterConstant<IAudioVoiceRepository>(_audioVoiceRepository.Object);

            _container.RegisterConstant<IReadRepository<IPublication>>(_publicationReadRepository.Object);

            _container.RegisterConstant<IPublicationRepository>(_publicationRepository.Object);

            _container.RegisterConstant<ISyncManager>(_syncManager.Object);
            
            _container.RegisterConstant<IBuyHandler>(_buyHandler.Object);
            
            // Called only after every constant above is registered, so IoCContainer is configured
            // with the full set of registrations.
            IoCContainer.ConfigureContainer(_container);

            // Opened after container configuration; TearDown releases it.
            _realm = _realmFactory.GetInstance();
            
            _audiobookRemoteId = 123123;

            _audioBookLocalId = Guid.NewGuid();
            // Strict: only RemoteId and LocalId are set up below, so reading any other member of
            // _audiobook throws.
            _audiobook = new Mock<IAudiobook>(MockBehavior.Strict);
            
            _audiobook
                .Setup(x => x.RemoteId)
                .Returns(_audiobookRemoteId);
            _audiobook
                .Setup(x => x.LocalId)
                .Returns(_audioBookLocalId);
        }

        [TearDown]
        public void TearDown()
        {
            // The realm goes first because it was opened from the configuration disposed on the
            // next line.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        /// <summary>
        /// This test and the next differ only in the last SetupDownloadMapping argument, false here
        /// and true there, and in the expected DownloadMappingFile count, Once versus Never.
        /// </summary>
        [Test]
        public async Task GetMappingFileForAudio_Should_Download_Mapping_When_It_Is_Not_Stored()
        {
            // Given
            var documentId = Guid.NewGuid();

            // The audiobook's LocalId is documentId, the same id later passed to DownloadMapping;
            // the second Guid given to the service is a fresh value.
            var audiobook = CreateAudiobook(documentId, false);

            // The single voice has AudiobookRemoteId 1, which matches the RemoteId 1 of both the
            // audiobook and the ebook built by the helpers.
            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                false);

            // When
            await new AudioContentService(_container).DownloadMapping(documentId, Guid.NewGuid());

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Once);
        }

        [Test]
        public async Task GetMappingFileForAudio_Should_Return_Downloaded_Mapping_When_It_Is_Stored()
        {
            // Given
            var documentId = Guid.NewGuid();

            // Same data as the previous test; only the last argument below changes to true.
            var audiobook = CreateAudiobook(documentId, false);

            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            // When
            await new AudioContentService(_container).DownloadMapping(documentId, Guid.NewGuid());

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Never);
        }

        /// <summary>
        /// Builds a Strict audiobook with RemoteId 1, the given LocalId and the given synchrobook
        /// flag. Reading any other member throws, so code paths that read, for example,
        /// PredefinedAudioVoiceRemoteId need a separately built mock.
        /// </summary>
        private static IAudiobook CreateAudiobook(
            Guid localId,
            bool isPartOfSynchrobook)
        {
            // Strict, so the three setups below are the whole readable surface of this audiobook.
            var audiobook = new Mock<IAudiobook>(MockBehavior.Strict);
            
            audiobook
                .Setup(x => x.RemoteId)
                .Returns(1);

            audiobook
                .Setup(x => x.LocalId)
                .Returns(localId);

            audiobook
                .Setup(x => x.IsPartOfSynchrobook)
                .Returns(isPartOfSynchrobook);

            return audiobook.Object;
        }

        /// <summary>
        /// Builds a Strict ebook with RemoteId 1, matching CreateAudiobook and CreateAudioVoice,
        /// and the given IsSynchrobook flag.
        /// </summary>
        private static IEbook CreateEbook(bool isSynchrobook)
        {
            var audiobook = new Mock<IEbook>(MockBehavior.Strict);

            audiobook
                .Setup(x => x.RemoteId)
                .Returns(1);

            // uwaga - to mogloby byc ciagle nowe, bo sie nam te dane w mockach dodaja w repozytorium, zanim probujemy je wyjac z bazy
            // chyba w tym konkretnym usecase'ie nie ma to znaczenia, ale warto miec na uwadze
            audiobook
                .Setup(x => x.LocalId)
                .Returns(Guid.NewGuid);

            // The flag passed by the caller; tests pair it with the audiobook's
            // IsPartOfSynchrobook.
            audiobook
                .Setup(x => x.IsSynchrobook)
                .Returns(isSynchrobook);

            return audiobook.Object;
        }

        /// <summary>
        /// Builds a Strict voice tied to audiobook remote id 1, with every boolean flag false. It
        /// therefore requires no notification, no manual update and no generation, and it is not
        /// artificial.
        /// </summary>
        private static IAudioVoice CreateAudioVoice()
        {
            var audioVoice = new Mock<IAudioVoice>(MockBehavior.Strict);

            audioVoice
                .Setup(x => x.AudiobookRemoteId)
                .Returns(1);

            // Guid.NewGuid() is evaluated once, when Returns is called, so this voice reports the
            // same LocalId on every read; a method-group Returns would instead produce a new value
            // on each call.
            audioVoice
                .Setup(x => x.LocalId)
                .Returns(Guid.NewGuid());

            audioVoice
                .Setup(x => x.IsArtificial)
                .Returns(false);

            audioVoice
                .Setup(x => x.RequireNotification)
                .Returns(false);

            audioVoice
                .Setup(x => x.NeedsGeneration)
                .Returns(false);

            audioVoice
                .Setup(x => x.WaitingForAudioGeneration)
                .Returns(false);

            // Captured when the setup runs, so the timestamp stays fixed for this voice's
            // lifetime.
            audioVoice
                .Setup(x => x.LastUpdateCheckDateTime)
                .Returns(DateTimeOffset.UtcNow);

            audioVoice
                .Setup(x => x.RequireManualUpdate)
                .Returns(false);

            return audioVoice.Object;
        }

        [Test]
        public async Task IsLectorUpdateAvailable_Should_Return_AudioVoice_When_Lector_For_Ebook_Is_Found()
        {
            // Given
            var audiobook = CreateAudiobook(Guid.NewGuid(), false);

            // ConnectSynchrobooks is allowed on the Strict mock for this test through a setup with
            // no Returns value.
            _synchrobookService
                .Setup(x => x.ConnectSynchrobooks(It.IsAny<ISet<PossibleSynchrobook>>()));

            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                false);

            // When
            await new AudioContentService(_container).DownloadMapping(_audioBookLocalId, Guid.NewGuid());

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Once);
        }

        /// <summary>
        /// Both synchrobook flags are false and the last argument is true; connecting the audiobook
        /// and the ebook is expected exactly once.
        /// </summary>
        [Test]
        public async Task DownloadMapping_ShouldConnectSynchrobooks_WhenAudiobookAndEbookCanBeConnected()
        {
            // Given
            var documentId = Guid.NewGuid();
            // LocalId equals documentId, the id handed to DownloadMapping.
            var audiobook = CreateAudiobook(documentId, false);

            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            // When
            await new AudioContentService(_container).DownloadMapping(documentId, Guid.NewGuid());

            // Then
            _synchrobookService
                .Verify(x => x.ConnectSynchrobooks(It.IsAny<ISet<PossibleSynchrobook>>()), Times.Once);
        }

        /// <summary>
        /// The only difference from the previous test is that the audiobook and the ebook are both
        /// flagged as synchrobook parts; ConnectSynchrobooks must then never be called.
        /// </summary>
        [Test]
        public async Task DownloadMapping_ShouldNotConnectSynchrobooks_WhenEbookIsPartOfSynchrobook()
        {
            // Given
            var documentId = Guid.NewGuid();
            // True marks this audiobook as already part of a synchrobook.
            var audiobook = CreateAudiobook(documentId, true);

            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.OptionExtensions.Some(CreateEbook(true)),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            // When
            await new AudioContentService(_container).DownloadMapping(documentId, Guid.NewGuid());

            // Then
            _synchrobookService
                .Verify(x => x.ConnectSynchrobooks(It.IsAny<ISet<PossibleSynchrobook>>()), Times.Never);
        }

        /// <summary>
        /// None&lt;IAudiobook&gt;() stands for an audiobook missing from the repository; in this
        /// case the service must not connect synchrobooks.
        /// </summary>
        [Test]
        public async Task DownloadMapping_ShouldNotConnectSynchrobooks_WhenNoAudiobookInRepository()
        {
            // Given
            var audiobook = Optional.Option.None<IAudiobook>();

            // The ebook, the voice and the last argument match the connect case, so only the
            // missing audiobook changes.
            SetupDownloadMapping(audiobook,
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            // When
            await new AudioContentService(_container).DownloadMapping(Guid.NewGuid(), Guid.NewGuid());

            // Then
            _synchrobookService
                .Verify(x => x.ConnectSynchrobooks(It.IsAny<ISet<PossibleSynchrobook>>()), Times.Never);
        }

        /// <summary>
        /// ConnectSynchrobooks is set up to return true, so a call would succeed on the Strict
        /// mock; only the Times.Never verification catches an unwanted call.
        /// </summary>
        [Test]
        public async Task DownloadMapping_ShouldNotConnectSynchrobooks_WhenNoEbookInRepository()
        {
            // Given
            var audiobook = CreateAudiobook(Guid.NewGuid(), false);

            _synchrobookService
                .Setup(x => x.ConnectSynchrobooks(It.IsAny<ISet<PossibleSynchrobook>>()))
                .Returns(true);

            // The ebook lookup yields None, while the audiobook, the voice and the last argument
            // are the same as in the connect case.
            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.Option.None<IEbook>(),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            // When
            await new AudioContentService(_container).DownloadMapping(Guid.NewGuid(), Guid.NewGuid());

            // Then
            _synchrobookService
                .Verify(x => x.ConnectSynchrobooks(It.IsAny<ISet<PossibleSynchrobook>>()), Times.Never);
        }

        /// <summary>
        /// Same setup as the no-audiobook synchrobook test, checked against DownloadMappingFile
        /// instead of ConnectSynchrobooks.
        /// </summary>
        [Test]
        public async Task DownloadMapping_ShouldNotCallDownloadMappingFile_WhenNoAudiobookInRepository()
        {
            // Given
            var audiobook = Optional.Option.None<IAudiobook>();

            SetupDownloadMapping(audiobook,
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            // When
            await new AudioContentService(_container).DownloadMapping(Guid.NewGuid(), Guid.NewGuid());

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Never);
        }

        /// <summary>
        /// Same setup as
        /// DownloadMapping_ShouldConnectSynchrobooks_WhenAudiobookAndEbookCanBeConnected; only the
        /// DownloadMappingFile count is verified here.
        /// </summary>
        [Test]
        public async Task DownloadMapping_ShouldNotCallDownloadMappingFile_WhenMappingIsStored()
        {
            // Given
            var documentId = Guid.NewGuid();
            var audiobook = CreateAudiobook(documentId, false);
            
            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            // When
            await new AudioContentService(_container).DownloadMapping(documentId, Guid.NewGuid());

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Never);
        }

        /// <summary>
        /// The audiobook is not part of a synchrobook and the last argument is true; no download is
        /// expected.
        /// </summary>
        [Test]
        public async Task DownloadMapping_ShouldNotCallDownloadMappingFile_WhenAudiobookIsNotPartOfSynchrobook()
        {
            // Given
            var documentId = Guid.NewGuid();
            var audiobook = CreateAudiobook(documentId, false);

            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            // When
            await new AudioContentService(_container).DownloadMapping(documentId, Guid.NewGuid());

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Never);
        }

        /// <summary>
        /// The audiobook is flagged as part of a synchrobook and the last argument is false;
        /// exactly one download is expected.
        /// </summary>
        [Test]
        public async Task
            DownloadMapping_ShouldCallDownloadMappingFile_WhenItIsNotStoredAndAudiobookIsPartOfSynchrobook()
        {
            // Given
            var documentId = Guid.NewGuid();
            // True sets IsPartOfSynchrobook, while the ebook below keeps IsSynchrobook false.
            var audiobook = CreateAudiobook(documentId, true);

            SetupDownloadMapping(Optional.OptionExtensions.Some(audiobook),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                false);

            // When
            await new AudioContentService(_container).DownloadMapping(documentId, Guid.NewGuid());

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Once);
        }

        /// <summary>
        /// An empty voice list from GetForAudiobook is the case with no voice, and the result must
        /// carry AudioContentInfoToDisplay.None.
        /// </summary>
        [Test]
        public async Task CheckIfLectorVersionIsAvailable_VoiceNotFound_ReturnsNoContentInfo()
        {
            //Given
            var ttsVoiceId = Guid.NewGuid();
            var publicationId = Guid.NewGuid();

            _audioVoiceRepository
                .Setup(x => x.GetForAudiobook(It.IsAny<long>()))
                .Returns(new List<IAudioVoice>());
            // A setup with no Returns value, so the auto-download queue call may happen without
            // throwing on the Strict mock.
            _autoDownloadService
                .Setup(x => x.AddAudioToDownloadQueueWaitForMappingDownload(It.IsAny<Guid>(), It.IsAny<Guid?>()));

            var audioContentService = new AudioContentService(_container);

            // When
            var result = await audioContentService
                .CheckIfLectorVersionIsAvailable(ttsVoiceId, publicationId);

            // Then
            Assert.That(result.ContentToDisplay, Is.EqualTo(AudioContentInfoToDisplay.None));
        }

        [Test]
        public async Task CheckIfLectorVersionIsAvailable_HasLectorAndUserNotifiedAndConsiderNotified_ReturnsNoContentInfo()
        {
            //Given
            var ttsVoiceId = Guid.NewGuid();
            var publicationId = Guid.NewGuid();

            // RequireNotification, RequireManualUpdate and ClearRequireManualUpdate are set up.
            // Reading any other member of this Strict voice would throw.
            var audioVoice = new Mock<IAudioVoice>(MockBehavior.Strict);
            audioVoice
                .Setup(x => x.RequireNotification)
                .Returns(false);
            audioVoice
                .Setup(x => x.RequireManualUpdate)
                .Returns(false);
            audioVoice
                .Setup(x => x.ClearRequireManualUpdate());

            // The single voice with both flags false must produce None.
            _audioVoiceRepository
                .Setup(x => x.GetForAudiobook(It.IsAny<long>()))
                .Returns(new List<IAudioVoice>
                {
                    audioVoice.Object
                });

            var audioContentService = new AudioContentService(_container);

            // When
            var result = await audioContentService
                .CheckIfLectorVersionIsAvailable(ttsVoiceId, publicationId);

            // Then
            Assert.That(result.ContentToDisplay, Is.EqualTo(AudioContentInfoToDisplay.None));
        }

        /// <summary>
        /// RequireNotification true alone must yield LectorUpdateAvailable. RequireManualUpdate is
        /// not set up on this Strict voice, so it throws if it is read.
        /// </summary>
        [Test]
        public async Task CheckIfLectorVersionIsAvailable_HasLectorAndUserNotifiedIsFalse_ReturnsLectorContentInfo()
        {
            //Given
            var ttsVoiceId = Guid.NewGuid();
            var publicationId = Guid.NewGuid();

            var audioVoice = new Mock<IAudioVoice>(MockBehavior.Strict);
            audioVoice
                .Setup(x => x.RequireNotification)
                .Returns(true);

            // Any audiobook remote id returns the one voice, so the id used in the lookup does not
            // affect this test.
            _audioVoiceRepository
                .Setup(x => x.GetForAudiobook(It.IsAny<long>()))
                .Returns(new List<IAudioVoice>
                {
                    audioVoice.Object
                });

            //audioContentService
            _publicationRepository.Setup(x => x.GetOptionalEbookForAudiobook(It.IsAny<Guid>()))
                .Returns((Guid publicationId) =>
                {
                    var publication = new Mock<IPublication>();

                    return Optional.OptionExtensions.Some((IPublication)publication.Object);
                });

            //audiobook
            _publicationRepository.Setup(x => x.GetOptionalForAudiobook(It.IsAny<Guid>()))
                .Returns((Guid publicationId) =>
                {
                    // A Loose audiobook whose only configured member is RemoteId.
                    var publication = new Mock<IAudiobook>();
                    // The int hash of ttsVoiceId, widened to long; the same hash links an
                    // audiobook to ttsVoiceId throughout these tests.
                    publication
                        .Setup(x => x.RemoteId)
                        .Returns(ttsVoiceId.GetHashCode());

                    return Optional.OptionExtensions.Some<IAudiobook>(publication.Object);
                });

            var audioContentService = new AudioContentService(_container);

            // When
            var result = await audioContentService
                .CheckIfLectorVersionIsAvailable(ttsVoiceId, publicationId);

            // Then
            Assert.That(result.ContentToDisplay, Is.EqualTo(AudioContentInfoToDisplay.LectorUpdateAvailable));
        }

        /// <summary>
        /// Mirror of the previous test with the flags swapped: RequireNotification false and
        /// RequireManualUpdate true must also give LectorUpdateAvailable.
        /// </summary>
        [Test]
        public async Task CheckIfLectorVersionIsAvailable_HasLectorAndConsiderNotifiedIsFalse_ReturnsLectorContentInfo()
        {
            //Given
            var ttsVoiceId = Guid.NewGuid();
            var publicationId = Guid.NewGuid();

            var audioVoice = new Mock<IAudioVoice>(MockBehavior.Strict);
            audioVoice
                .Setup(x => x.RequireNotification)
                .Returns(false);
            audioVoice
                .Setup(x => x.RequireManualUpdate)
                .Returns(true);

            // One voice with the flags swapped, returned for any audiobook id.
            _audioVoiceRepository
                .Setup(x => x.GetForAudiobook(It.IsAny<long>()))
                .Returns(new List<IAudioVoice>
                {
                    audioVoice.Object
                });

            //audioContentService
            _publicationRepository.Setup(x => x.GetOptionalEbookForAudiobook(It.IsAny<Guid>()))
                .Returns((Guid publicationId) =>
                {
                    var publication = new Mock<IPublication>();

                    return Optional.OptionExtensions.Some((IPublication)publication.Object);
                });

            //audiobook
            _publicationRepository.Setup(x => x.GetOptionalForAudiobook(It.IsAny<Guid>()))
                .Returns((Guid publicationId) =>
                {
                    var publication = new Mock<IAudiobook>();
                    publication
                        .Setup(x => x.RemoteId)
                        .Returns(ttsVoiceId.GetHashCode());

                    return Optional.OptionExtensions.Some<IAudiobook>(publication.Object);
                });

            var audioContentService = new AudioContentService(_container);

            // When
            var result = await audioContentService
                .CheckIfLectorVersionIsAvailable(ttsVoiceId, publicationId);

            // Then
            Assert.That(result.ContentToDisplay, Is.EqualTo(AudioContentInfoToDisplay.LectorUpdateAvailable));
        }

        /// <summary>
        /// There are no stored voices, but the audiobook's PredefinedAudioVoiceRemoteId equals
        /// ttsVoiceId.GetHashCode(). The content service setups below permit its calls: no content
        /// file path, an element-count update that emits true once, and a root path setter.
        /// </summary>
        [Test]
        public async Task CheckIfLectorVersionIsAvailable_NoLectorLocalEbookWithLector_ReturnsLectorContentInfo()
        {
            //Given
            var ttsVoiceId = Guid.NewGuid();
            var publicationId = Guid.NewGuid();
            
            _audioVoiceRepository
                .Setup(x => x.GetForAudiobook(It.IsAny<long>()))
                .Returns(new List<IAudioVoice>());

            // Strict, so PredefinedAudioVoiceRemoteId is the only member that may be read from
            // this audiobook.
            var audiobook = new Mock<IAudiobook>(MockBehavior.Strict);
            audiobook
                .Setup(x => x.PredefinedAudioVoiceRemoteId)
                .Returns(ttsVoiceId.GetHashCode());

            //audioContentService
            _publicationRepository.Setup(x => x.GetOptionalForAudiobook(It.IsAny<Guid>()))
                .Returns(Optional.OptionExtensions.Some(audiobook.Object));

            _publicationContentService
                .Setup(x => x.GetContentFilePath(It.IsAny<IPublication>(), It.IsAny<EpubPublicationContent>()))
                .Returns(Optional.Option.None<string>());

            // Observable.Return(true) emits a single true and then completes.
            _publicationContentService
                .Setup(x => x.UpdatePublicationWithElementsCount(It.IsAny<IPublication>()))
                .Returns(Observable.Return(true));

            _publicationContentService
                .Setup(x => x.SetInFileRootPath(It.IsAny<Guid>(), It.IsAny<string>()));

            var audioContentService = new AudioContentService(_container);

            // When
            var result = await audioContentService
                .CheckIfLectorVersionIsAvailable(ttsVoiceId, publicationId);

            // Then
            Assert.That(result.ContentToDisplay, Is.EqualTo(AudioContentInfoToDisplay.LectorUpdateAvailable));
        }

        /// <summary>
        /// A Loose audiobook and an ebook lookup that returns None; the expected result is
        /// LectorUpdateAvailable.
        /// </summary>
        [Test]
        public async Task CheckIfLectorVersionIsAvailable_NoLectorNoLocalEbookWithLectorVoicesOnline_ReturnsLectorContentInfo()
        {
            //Given
            var ttsVoiceId = Guid.NewGuid();
            var publicationId = Guid.NewGuid();

            // Loose, so members other than PredefinedAudioVoiceRemoteId return defaults instead of
            // throwing.
            var audiobook = new Mock<IAudiobook>();
            audiobook
                .Setup(x => x.PredefinedAudioVoiceRemoteId)
                .Returns(ttsVoiceId.GetHashCode());

            _publicationRepository.Setup(x => x.GetOptionalForAudiobook(It.IsAny<Guid>()))
                .Returns((Guid publicationId) =>
                {
                    return Optional.OptionExtensions.Some<IAudiobook>(audiobook.Object);
                });

            _publicationRepository.Setup(x => x.GetOptionalEbookForAudiobook(It.IsAny<Guid>()))
                .Returns((Guid publicationId) =>
                {
                    return Optional.Option.None<IPublication>();
                });

            var audioContentService = new AudioContentService(_container);

            // When
            var result = await audioContentService
                .CheckIfLectorVersionIsAvailable(ttsVoiceId, publicationId);

            Assert.That(result.ContentToDisplay, Is.EqualTo(AudioContentInfoToDisplay.LectorUpdateAvailable));
        }

        /// <summary>
        /// Same as the previous test except that GetOptionalEbookForAudiobook has no setup. On the
        /// Strict repository a call to it throws a MockException rather than returning None, and
        /// the expected result is None.
        /// </summary>
        [Test]
        public async Task CheckIfLectorVersionIsAvailable_NoLectorNoLocalEbookWithLectorNoVoicesOnline_ReturnsNoContentInfo()
        {
            //Given
            var ttsVoiceId = Guid.NewGuid();
            var publicationId = Guid.NewGuid();

            // Loose audiobook carrying the same voice remote id as the previous test.
            var audiobook = new Mock<IAudiobook>();
            audiobook
                .Setup(x => x.PredefinedAudioVoiceRemoteId)
                .Returns(ttsVoiceId.GetHashCode());

            _publicationRepository.Setup(x => x.GetOptionalForAudiobook(It.IsAny<Guid>()))
                .Returns((Guid publicationId) =>
                {
                    return Optional.OptionExtensions.Some<IAudiobook>(audiobook.Object);
                });
            
            var audioContentService = new AudioContentService(_container);

            // When
            var result = await audioContentService
                .CheckIfLectorVersionIsAvailable(ttsVoiceId, publicationId);

            // Then
            Assert.That(result.ContentToDisplay, Is.EqualTo(AudioContentInfoToDisplay.None));
        }

        /// <summary>
        /// StartTransaction returns an Optional None carrying an exception, the failure form of
        /// Option&lt;BuyStatusNewResponse, Exception&gt;. NUnit's ThrowsAsync&lt;Exception&gt;
        /// requires an exception of exactly type Exception, not a subclass.
        /// </summary>
        [Test]
        public void BuyAudio_ShouldThrowException_WhenBuyHandlerThrowsException()
        {
            // Given
            _buyHandler
                .Setup(x => x.StartTransaction(It.IsAny<long>(), It.IsAny<bool>()))
                .Returns(Optional.Option.None<BuyStatusNewResponse, Exception>(new Exception()));

            // When - then
            Assert.ThrowsAsync<Exception>(async () => await new AudioContentService(_container).BuyAudio(default(AudioContentInfo)));

            // Runs after the assertion, so it confirms that the transaction was started exactly
            // once even though BuyAudio threw.
            _buyHandler
                .Verify(x => x.StartTransaction(It.IsAny<long>(), It.IsAny<bool>()), Times.Once);
        }

        /// <summary>
        /// A successful Option whose response has Status BuyStatus.Error must surface as a
        /// BuyAudioException. The exact-type match of ThrowsAsync means a plain Exception would
        /// fail this test.
        /// </summary>
        [Test]
        public void BuyAudio_ShouldThrowBuyAudioException_WhenResultFromBuyHandlerHasStatusOtherThanOk()
        {
            // Given
            _buyHandler
                .Setup(x => x.StartTransaction(It.IsAny<long>(), It.IsAny<bool>()))
                .Returns(Optional.OptionExtensions.Some<BuyStatusNewResponse, Exception>(new BuyStatusNewResponse
                {
                    Status = BuyStatus.Error
                }));

            // When - then
            Assert.ThrowsAsync<BuyAudioException>(async () => await new AudioContentService(_container).BuyAudio(default(AudioContentInfo)));

            // One StartTransaction call is expected; a retry would fail this verification.
            _buyHandler
                .Verify(x => x.StartTransaction(It.IsAny<long>(), It.IsAny<bool>()), Times.Once);
        }

        /// <summary>
        /// _audioBookLocalId is used both as the audiobook's LocalId and as the argument to
        /// GetMappingFileForAudio, so the two ids are equal.
        /// </summary>
        [Test]
        public async Task GetMappingFileForAudioWithError_ShouldDownloadMapping_WhenItIsNotStored()
        {
            // Given
            var documentId = Guid.NewGuid();

            var optimizedAudioMeta = new OptimizedAudioMeta();

            // The audiobook is found and its mapping is not stored, so the service must download it.
            SetupDownloadMapping(Optional.OptionExtensions.Some(CreateAudiobook(_audioBookLocalId, false)),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                false);

            var audioContentService = new AudioContentService(_container);

            // When
            await audioContentService.GetMappingFileForAudio(_audioBookLocalId);

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Once);
        }

        /// <summary>
        /// Nothing beyond SetUp is configured, so each method call on the Strict mocks lacks a
        /// setup; GetMappingFileForAudio is expected to fail with an exception of exactly type
        /// Exception.
        /// </summary>
        [Test]
        public async Task GetMappingFileForAudioWithError_ShouldReturnException_WhenDownloadedMappingIsMissing()
        {
            // Given
            var documentId = Guid.NewGuid();

            var optimizedAudioMeta = new OptimizedAudioMeta();

            var audioContentService = new AudioContentService(_container);

            // When - Then
            Assert.ThrowsAsync<Exception>(async () => await audioContentService.GetMappingFileForAudio(_audioBookLocalId));
        }

        /// <summary>
        /// Only the steps up to the download are set up: the audiobook lookup, a stored-mapping
        /// check that answers false, and a download that fails.
        /// </summary>
        [Test]
        public async Task GetMappingFileForAudio_ShouldReturnException_WhenItOccuredDuringDownloading()
        {
            // Given
            var localDocumentId = Guid.NewGuid();

            var audiobook = CreateAudiobook(localDocumentId, false);

            // Any Guid returns this audiobook, whose LocalId is localDocumentId.
            _publicationRepository
                .Setup(x => x.GetOptionalForAudiobook(It.IsAny<Guid>()))
                .Returns(Optional.OptionExtensions.Some(audiobook));

            // False sends the flow toward a download instead of using a stored mapping.
            _audioWebClient
                .Setup(x => x.IsMainMappingOrSynchrobookMappingStored(It.IsAny<Guid>()))
                .Returns(false);

            // Observable.Throw emits OnError on subscription, so any subscriber, including an
            // await on the observable, receives this exception instead of a value.
            _audioWebClient
                .Setup(x => x.DownloadMappingFile(It.IsAny<Guid>()))
                .Returns(Observable.Throw<Unit>(new Exception()));

            // Assert.ThrowsAsync blocks until the delegate's task completes, so the assertion is
            // decided before the test method returns.
            var audioContentService = new AudioContentService(_container);

            // When - then
            Assert.ThrowsAsync<Exception>(async () => await audioContentService.GetMappingFileForAudio(localDocumentId));
        }

        /// <summary>
        /// Stored case: the same ids as the download test above, but with true as the last argument
        /// and no DownloadMappingFile call expected.
        /// </summary>
        [Test]
        public async Task GetMappingFileForAudioWithError_ShouldReturnDownloadedMapping_WhenItIsStored()
        {
            // Given
            var documentId = Guid.NewGuid();

            var optimizedAudioMeta = new OptimizedAudioMeta();

            // The audiobook is found and its mapping is stored, so the service must not download it.
            SetupDownloadMapping(Optional.OptionExtensions.Some(CreateAudiobook(_audioBookLocalId, false)),
                Optional.OptionExtensions.Some(CreateEbook(false)),
                new List<IAudioVoice> { CreateAudioVoice() },
                true);

            var audioContentService = new AudioContentService(_container);
            
            // When
            await audioContentService.GetMappingFileForAudio(_audioBookLocalId);

            // Then
            _audioWebClient
                .Verify(x => x.DownloadMappingFile(It.IsAny<Guid>()), Times.Never);
        }

        /// <summary>
        /// No setups beyond SetUp, so the audiobook lookup is left unconfigured; the test expects
        /// an exception of exactly type Exception.
        /// </summary>
        [Test]
        public async Task GetMappingFileForAudioWithError_Should_ReturnException_WhenAudiobookIsNotFound()
        {
            //Given
            var documentId = Guid.NewGuid();
            var audioContentService = new AudioContentService(_container);

            //When - then
            Assert.ThrowsAsync<Exception>(async () => await audioContentService.GetMappingFileForAudio(_audioBookLocalId));
        }
    }
}
