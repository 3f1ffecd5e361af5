/*
 * Tests for ImportEpubService, built in CreateSut from the Object values of five mocks. Each
 * Import test arranges mocks through the setup helpers, then calls Import with _defaultEpubInfo
 * and verifies calls on the mocks. The success tests check that the publication is stored, its
 * directory is created, its content is saved and its cover is imported. The failure tests make
 * cover extraction or cover import throw, then check that the database rows and the directory are
 * deleted. CreateSut is called in the Act step, after the Arrange setups, and adds its own setups
 * for Clear and Dispose.
 */
using Ralmetra.Epub;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Publication;
using Ralmetra.Viewer;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;
using System.Linq.Expressions;

namespace Ralmetra.Tests.Viewer
{
    [TestFixture]
    public partial class ImportEpubServiceTests
    {
        /// <summary>
        /// Shared input for every Import call in this fixture. Its Name is compared with the stored
        /// publication's FileName, and its Content is what SaveFile must receive.
        /// </summary>
        private readonly ImportEpubInfo _defaultEpubInfo = new ImportEpubInfo("path", 100L, [],"title","author");

        /// <summary>
        /// Only the first five mocks below are constructor arguments in CreateSut; tests still
        /// verify calls on _epubContainer, _epubContentService and _publicationWriteRepository.
        /// </summary>
        private Mock<Mobile.Db.DataAccess.IRealmFactory> _realmFactory;
        private Mock<IPublicationFileService> _publicationFileService;
        private Mock<IPublicationFactory> _publicationFactory;
        private Mock<IExtendedStorageManager> _storageManager;
        private Mock<ICoverService> _coverService;
        private Mock<Core.Epub.Reader.Container.IBookData> _bookData;
        private Mock<IExtendedEpubContainer> _epubContainer;
        private Mock<IEpubContentService> _epubContentService;
        private Mock<IPublicationWriteRepository> _publicationWriteRepository;
        private Mock<IPublicationRepository> _publicationRepository;
        private DryIocAdapter _container;

        /// <summary>
        /// Passed to callbacks by RunWithRealm and disposed after each test.
        /// </summary>
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;

        /// <summary>
        /// Runs after every test and calls Dispose on both fields directly, so a test that leaves
        /// either field null fails here with a NullReferenceException.
        /// </summary>
        [TearDown]
        public void TearDown()
        {
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }
        
        [Test]
        public void VerifyThatImportEpubServiceHasNullGuards()
        {
            // Assert
            NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(ImportEpubService));
            // The dictionary gives a factory for ImportEpubInfo values alongside
            // NullGuardUtils.DefaultParametersFactory, so _defaultEpubInfo is the value supplied
            // for that parameter type.
            NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(ImportEpubService), new Dictionary<Type, Func<object>>()
                {
                    { typeof(ImportEpubInfo), () => { return _defaultEpubInfo; } }
                },
                NullGuardUtils.DefaultParametersFactory);
        }

        /// <summary>
        /// Has no Arrange step and depends only on the mock state and the setups added by
        /// CreateSut.
        /// </summary>
        [Test]
        public async Task ImportData_PublicationDataIsStoredInDatabase()
        {
            // Act
            await CreateSut().Import(_defaultEpubInfo);

            // Assert
            _publicationWriteRepository.Verify(x => x.AddPublication(It.Is<IPublication>(p => p.FileName == _defaultEpubInfo.Name)));
        }

        [Test]
        public async Task ImportData_CreatesDirectoryToStorePublicationFiles()
        {
            // Arrange
            var paths = SetupPublicationWithContent();
        
            // Times.Once in the assertion means Import must ensure the directory exactly one time,
            // not once per file.
            SetupInfrastructureForFileOperations();
        
            // Act
            await CreateSut().Import(_defaultEpubInfo);

            // Assert
            _publicationFileService.Verify(x => x.EnsureDirectoryExists(paths.publication), Times.Once);
        }

        [Test]
        public async Task ImportData_CopiesPublicationFiles()
        {
            // Arrange
            var paths = SetupPublicationWithContent();
        
            // The Content from the import info must be saved under the created publication's
            // FileName, not under the info's path.
            SetupInfrastructureForFileOperations();
        
            // Act
            await CreateSut().Import(_defaultEpubInfo);

            // Assert
            _publicationFileService.Verify(x => x.SaveFile(_defaultEpubInfo.Content, paths.publication.FileName), Times.Once);
        }

        [Test]
        public async Task ImportData_ImportsCoverFromEbook()
        {
            // Arrange
            var publicationLocalId = Guid.NewGuid();
            // Item1 is the extraction path and Item2 the destination path; the assertion checks
            // that they reach the cover service in that order.
            var coverPaths = ("ExtractionCoverPath", "DestCoverPath");

            var paths = SetupPublicationWithContent(publicationLocalId);
        
            SetupInfrastructureForFileOperations();
            
            // Some wraps the tuple in an Option, which stands for a found cover.
            _epubContentService.Setup(x => x.ExtractCover(It.IsAny<IPublication>())).Returns(coverPaths.Some());
            _coverService.Setup(x => x.Import(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<Guid>())).Returns(Task.CompletedTask);
        
            // Act
            await CreateSut().Import(_defaultEpubInfo);

            // Assert
            _epubContentService.Verify(x => x.ExtractCover(paths.publication));
            // The Guid passed to the setup helper must arrive as the third argument, which ties
            // the cover to that publication's local id.
            _coverService.Verify(x => x.Import(coverPaths.Item1, coverPaths.Item2, publicationLocalId));
        }
        
        [Test]
        public async Task ImportData_CleansUpDatabaseAndDirectory_ImportFilesFailureWithException()
        {
            // Arrange
            var paths = SetupPublicationWithContent();
            
            SetupInfrastructureForFileOperations();

            // Import is awaited with no expected exception, so the test also fails if the service
            // lets this exception escape instead of cleaning up.
            _epubContentService
                .Setup(x => x.ExtractCover(It.IsAny<IPublication>()))
                .Throws<Exception>();

            SetupDeletion();
            
            // Act
            await CreateSut().Import(_defaultEpubInfo);
            
            // Assert
            _publicationWriteRepository.Verify(x => x.DeletePublicationContent(paths.publication));
            // The true argument is matched exactly, so a cleanup call with false fails this
            // verification.
            _publicationWriteRepository.Verify(x => x.DeletePublication(paths.publication, true));
            _publicationFileService.Verify(x => x.DeleteDirectory(paths.publication));
        }

        [Test]
        public async Task ImportData_CleansUpDatabaseAndDirectory_CoverExtractionFailureWithException()
        {
            // Arrange
            var paths = SetupPublicationWithContent();
            
            SetupInfrastructureForFileOperations();

            _epubContentService
                .Setup(x => x.ExtractCover(It.IsAny<IPublication>()))
                .Throws<Exception>();

            SetupDeletion();
            
            // Act
            await CreateSut().Import(_defaultEpubInfo);
            
            // Assert
            _publicationWriteRepository.Verify(x => x.DeletePublicationContent(paths.publication));
            _publicationWriteRepository.Verify(x => x.DeletePublication(paths.publication, true));
            _publicationFileService.Verify(x => x.DeleteDirectory(paths.publication));
        }
        
        [Test]
        public async Task ImportData_CleansUpDatabaseAndDirectory_CoverImportFailureWithException()
        {
            // Arrange
            var paths = SetupPublicationWithContent();
            
            SetupInfrastructureForFileOperations();
        
            // Moq's Throws makes the call itself throw instead of returning a faulted Task.
            _coverService
                .Setup(x => x.Import(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<Guid>()))
                .Throws<Exception>();
        
            SetupDeletion();
            
            // Act
            await CreateSut().Import(_defaultEpubInfo);

            // Assert
            _publicationWriteRepository.Verify(x => x.DeletePublicationContent(paths.publication));
            _publicationWriteRepository.Verify(x => x.DeletePublication(paths.publication, true));
            _publicationFileService.Verify(x => x.DeleteDirectory(paths.publication));
        }
        
        /// <summary>
        /// Checks the cleanup after a successful import, with the cover extracted and imported.
        /// </summary>
        [Test]
        public async Task ImportData_CleansEpubDependencies()
        {
            // Arrange
            var publicationLocalId = Guid.NewGuid();
            var coverPaths = ("ExtractionCoverPath", "DestCoverPath");

            SetupPublicationWithContent(publicationLocalId);
            
            SetupInfrastructureForFileOperations();
        
            _epubContentService.Setup(x => x.ExtractCover(It.IsAny<IPublication>())).Returns(coverPaths.Some());
            _coverService.Setup(x => x.Import(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<Guid>())).Returns(Task.CompletedTask);

            // Act
            await CreateSut().Import(_defaultEpubInfo);

            // Assert
            _epubContainer.Verify(x => x.Dispose());
            // Clear returns the Task set up in CreateSut, so the verification only checks that
            // Clear was called.
            _epubContentService.Verify(x => x.Clear());
        }

        /// <summary>
        /// Forwards Guid.Empty as the local id for tests that never compare ids.
        /// </summary>
        private (IPublication publication, IPublicationContent content) SetupPublicationWithContent(string fileName = "fileName")
            => SetupPublicationWithContent(Guid.Empty, fileName);

        private ImportEpubService CreateSut()
        {
            // Gives Clear a completed task so the service has a non-null Task to await.
            _epubContentService
                .Setup(x => x.Clear())
                .Returns(Task.CompletedTask);

            _epubContainer
                .Setup(x => x.Dispose());

            // The constructor takes five dependencies, the same count the null-guard test checks
            // across its constructors.
            return new ImportEpubService(
                _realmFactory.Object,
                _publicationFileService.Object,
                _publicationFactory.Object,
                _storageManager.Object,
                _coverService.Object
            );
        }

        /// <summary>
        /// Hands the write-repository mock's object to the callback and returns the callback's
        /// Option&lt;Guid&gt; task unchanged.
        /// </summary>
        private Task<Option<Guid>> RunWithWriteRepository(Func<IPublicationWriteRepository, Task<Option<Guid>>> action)
            => action(_publicationWriteRepository.Object);

        /// <summary>
        /// Runs the callback synchronously against the shared _realm field.
        /// </summary>
        private void RunWithRealm(Action<Realm> action)
            => action(_realm);
    }
}
