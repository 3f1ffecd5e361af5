/*
 * Unit tests for StoryImageBuilder.GetStoryImage, run against a TestStoryImageBuilder whose cover
 * lookup and story creation return values fixed by a TestStoryImageBuilderSetup. SetUp builds a
 * fresh DryIoc container for each test, registers mocked file and temp-download services in it and
 * installs it through IoCContainer.ConfigureContainer. Each test then makes the file service
 * report the temp path for "{id}-story.jpg" as existing or missing. A mocked publication model
 * supplies the id, the cover URL option and the author. Each test checks whether the emitted
 * option has a value, or that a null request throws ArgumentNullException.
 */
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync.Download.Temp;
using Ralmetra.Shelf.Publication;
using Ralmetra.Sharing;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Tests.Sharing
{
    [TestFixture]
    public class StoryImageBuilderTests
    {
        /// <summary>
        /// CoverImageUri is the local path that every mocked model returns as its CoverUrl, while
        /// CoverImageUrl is the remote value set on the inner publication when a test passes it.
        /// </summary>
        private const string CoverImageUri = "/storage/emulated/0/pics/main-cover.jpg";
        private const string CoverImageUrl = "https://www.bookstore.example/main-cover.jpg";
        private const string Author = "Brandon Sanderson";
        private const string Title = "The Way of Kings";

        /// <summary>
        /// Rebuilt by SetUp before every test, so registrations and mock setups never carry over
        /// from one test to the next.
        /// </summary>
        private IContainer _container;
        private Mock<IPublicationFileService> _fileService;
        private Mock<ITempFileDownloadService> _tempFileDownloadService;

        [SetUp]
        public void SetUp()
        {
            _container = new DryIocAdapter();

            _fileService = new Mock<IPublicationFileService>();
            _tempFileDownloadService = new Mock<ITempFileDownloadService>();

            // The mock objects are registered as constants, so anything resolving these interfaces
            // gets the same instances that the tests configure later with Setup calls.
            _container.RegisterConstant<IPublicationFileService>(_fileService.Object);
            _container.RegisterConstant<ITempFileDownloadService>(_tempFileDownloadService.Object);

            // Hands the container to the static IoCContainer only after both registrations are in
            // place.
            IoCContainer.ConfigureContainer(_container);
        }

        [Test]
        public void GetStoryImage_StoryFromCache_ReturnsTrue()
        {
            Guid publicationId = Guid.NewGuid();
            string storyFile = GetStoryFileName(publicationId);
            string storyPath = GetStoryFilePath(storyFile);

            // StoryFromCache supplies no covers and no created story, so this case differs from
            // the others in that the file service reports the story path as existing.
            TestStoryImageBuilderSetup storySetup = TestStoryImageBuilderSetup.StoryFromCache();
            TestStoryImageBuilder storyImageBuilder = new TestStoryImageBuilder(_container, storySetup);

            _fileService.Setup(x => x.GetPathToTempFile(storyFile)).Returns(storyPath);
            _fileService.Setup(x => x.CheckFileExists(storyPath)).Returns(true);

            Mock<IPublicationModel> publicationModel = CreatePublicationModel(publicationId, CoverImageUrl.Some(), Author.Some());

            storyImageBuilder.GetStoryImage(ShareRequest.Create(publicationModel.Object))
                .Subscribe(s => Assert.True(s.HasValue));
        }

        [Test]
        public void GetStoryImage_NoStoryNoCovers_ReturnsFalse()
        {
            Guid publicationId = Guid.NewGuid();
            string storyFile = GetStoryFileName(publicationId);
            string storyPath = GetStoryFilePath(storyFile);

            // NoStoryNoCovers yields the same all-None setup as StoryFromCache, but here the story
            // file is reported missing and the publication has no cover URL, and no value is
            // expected.
            TestStoryImageBuilderSetup storySetup = TestStoryImageBuilderSetup.NoStoryNoCovers();
            TestStoryImageBuilder storyImageBuilder = new TestStoryImageBuilder(_container, storySetup);

            _fileService.Setup(x => x.GetPathToTempFile(storyFile)).Returns(storyPath);
            _fileService.Setup(x => x.CheckFileExists(storyPath)).Returns(false);

            Mock<IPublicationModel> publicationModel = CreatePublicationModel(publicationId, Option.None<string>(), Author.Some());

            storyImageBuilder.GetStoryImage(ShareRequest.Create(publicationModel.Object))
                .Subscribe(s => Assert.False(s.HasValue));
        }

        [Test]
        public void GetStoryImage_NoStoryCachedCover_ReturnsFalse()
        {
            Guid publicationId = Guid.NewGuid();
            string storyFile = GetStoryFileName(publicationId);
            string storyPath = GetStoryFilePath(storyFile);
            // Only a cached cover is supplied while CreatedStory stays None, so no value is
            // expected even though a cover is available.
            TestStoryImageBuilderSetup storySetup = TestStoryImageBuilderSetup.NoStoryCachedCover(new TestCoverImage());
            TestStoryImageBuilder storyImageBuilder = new TestStoryImageBuilder(_container, storySetup);

            _fileService.Setup(x => x.GetPathToTempFile(storyFile)).Returns(storyPath);
            _fileService.Setup(x => x.CheckFileExists(storyPath)).Returns(false);

            storyImageBuilder.GetStoryImage(ShareRequest.Create(CreatePublicationModel(publicationId, CoverImageUrl.Some(), Author.Some()).Object))
                .Subscribe(s => Assert.False(s.HasValue));
        }

        [Test]
        public void GetStoryImage_StoryFromCachedCover_ReturnsTrue()
        {
            Guid publicationId = Guid.NewGuid();
            string storyFile = GetStoryFileName(publicationId);
            string storyPath = GetStoryFilePath(storyFile);
            // Same arrangement as the previous test except that CreatedStory holds storyPath,
            // which the overridden CreateStory returns unchanged, so a value is expected.
            TestStoryImageBuilderSetup storySetup = TestStoryImageBuilderSetup.StoryFromCachedCover(new TestCoverImage(), storyPath);
            TestStoryImageBuilder storyImageBuilder = new TestStoryImageBuilder(_container, storySetup);

            _fileService.Setup(x => x.GetPathToTempFile(storyFile)).Returns(storyPath);
            _fileService.Setup(x => x.CheckFileExists(storyPath)).Returns(false);

            storyImageBuilder.GetStoryImage(ShareRequest.Create(CreatePublicationModel(publicationId, CoverImageUrl.Some(), Author.Some()).Object))
                .Subscribe(s => Assert.True(s.HasValue));
        }

        [Test]
        public void GetInstagramStoryImage_StoryFromCachedCoverNoAuthor_ReturnsTrue()
        {
            Guid publicationId = Guid.NewGuid();
            string storyFile = GetStoryFileName(publicationId);
            string storyPath = GetStoryFilePath(storyFile);
            TestStoryImageBuilderSetup storySetup = TestStoryImageBuilderSetup.StoryFromCachedCover(new TestCoverImage(), storyPath);
            TestStoryImageBuilder storyImageBuilder = new TestStoryImageBuilder(_container, storySetup);

            _fileService.Setup(x => x.GetPathToTempFile(storyFile)).Returns(storyPath);
            _fileService.Setup(x => x.CheckFileExists(storyPath)).Returns(false);

            // A None author becomes a null Author on the model through ValueOrDefault, and a value
            // is still expected.
            Mock<IPublicationModel> publicationModel = CreatePublicationModel(publicationId, CoverImageUrl.Some(), Option.None<string>());

            storyImageBuilder.GetStoryImage(ShareRequest.Create(publicationModel.Object))
                .Subscribe(s => Assert.True(s.HasValue));
        }

        [Test]
        public void GetStoryImage_InputIsNull_ThrowsException()
        {
            TestStoryImageBuilderSetup storySetup = TestStoryImageBuilderSetup.StoryFromCache();
            TestStoryImageBuilder builder = new TestStoryImageBuilder(_container, storySetup);

            // The ArgumentNullException must be raised synchronously inside this lambda, either by
            // GetStoryImage itself or when subscribing to its result.
            Assert.Throws<ArgumentNullException>(() =>
            {
                builder.GetStoryImage(null)
                    .Subscribe(s => Assert.True(s.HasValue));
            });
        }

        private static string GetCoverFileName(Guid publicationId)
        {
            return $"{publicationId}-story-cover.jpg";
        }

        /// <summary>
        /// Must match the name passed to GetPathToTempFile in the mock setups; for an id X the mock
        /// expects "X-story.jpg".
        /// </summary>
        private static string GetStoryFileName(Guid publicationId)
        {
            return $"{publicationId}-story.jpg";
        }

        private static string GetStoryFilePath(string fileName)
        {
            // Prefixes a fixed folder, so "X-story.jpg" becomes "C:/temp/X-story.jpg"; the path
            // only has to agree between the GetPathToTempFile and CheckFileExists setups and the
            // path given to StoryFromCachedCover.
            return $"C:/temp/{fileName}";
        }

        /// <summary>
        /// The model's own CoverUrl is always the local CoverImageUri, and only the inner
        /// publication's CoverUrl follows the coverImageUrl argument. LocalId carries
        /// publicationId, RemoteId is fixed at 0 and Title is constant.
        /// </summary>
        private static Mock<IPublicationModel> CreatePublicationModel(Guid publicationId, Option<string> coverImageUrl, Option<string> author)
        {
            Mock<IPublicationModel> publicationModel = new Mock<IPublicationModel>();
            Mock<Ralmetra.Mobile.Db.Publications.Models.IPublication> publication = new Mock<Ralmetra.Mobile.Db.Publications.Models.IPublication>();
            publication.SetupGet(x => x.LocalId).Returns(publicationId);
            publication.SetupGet(x => x.CoverUrl).Returns(coverImageUrl);
            publication.SetupGet(x => x.RemoteId).Returns(0);
            publicationModel.SetupGet(x => x.CoverUrl).Returns(CoverImageUri);
            publicationModel.SetupGet(x => x.Publication).Returns(publication.Object);
            publicationModel.SetupGet(x => x.Title).Returns(Title);
            publicationModel.SetupGet(x => x.Author).Returns(author.ValueOrDefault());

            return publicationModel;
        }
    }
}
