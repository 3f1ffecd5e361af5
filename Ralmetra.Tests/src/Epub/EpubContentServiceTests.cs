/*
 * Unit tests for EpubContentService, which CreateSut builds from loose Moq mocks of the EPUB
 * container, storage manager, publication file service and content loader; Setup recreates these
 * mocks before every test. The tests check null guards on each constructor dependency and on the
 * public methods' reference arguments. They check that ExtractCover and GetEpubResourceContent
 * yield None when there is no cover or after Clear, and that LoadChunkContent,
 * GetEpubResourceContent and Clear hand work to the loader or container mocks. ContentItem
 * instances are built through reflection because its parameterless constructor is non-public.
 */
using System.Reflection;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync;
using Ralmetra.Viewer;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Epub;

[TestFixture]
public class EpubContentServiceTests
{
    /// <summary>
    /// Setup reassigns these before each test, so setups and verifications never carry over between
    /// tests; null! only silences the nullable warning until then.
    /// </summary>
    private Mock<IExtendedEpubContainer> _epubContainer = null!;
    private Mock<IExtendedStorageManager> _storageManager = null!;
    private Mock<IPublicationFileService> _publicationFileService = null!;
    private Mock<IContentLoader> _contentLoader = null!;
    private Mock<ICoverFinder> _coverFinder = null!;
    /// <summary>
    /// Serves only as the publication argument to ExtractCover; no test configures it, so the loose
    /// mock answers every call with defaults.
    /// </summary>
    private Mock<IPublication> _publication = null!;

    [SetUp]
    public void Setup()
    {
        // Loose mocks return default values for unstubbed members instead of throwing, so each
        // test stubs only what its scenario needs.
        _epubContainer = new Mock<IExtendedEpubContainer>(MockBehavior.Loose);
        _storageManager = new Mock<IExtendedStorageManager>(MockBehavior.Loose);
        _publicationFileService = new Mock<IPublicationFileService>(MockBehavior.Loose);
        _contentLoader = new Mock<IContentLoader>(MockBehavior.Loose);
        _coverFinder = new Mock<ICoverFinder>(MockBehavior.Loose);
        _publication = new Mock<IPublication>(MockBehavior.Loose);

        // Every test starts with the container reporting a null OPSDir; a test that needs a
        // directory must add its own setup.
        _epubContainer.Setup(x => x.OPSDir)
            .Returns((string?)null);
    }

    [Test]
    public void Construction_ThrowsANE_EpubContainerIsNull()
    {
        // Each constructor test passes null for exactly one dependency and valid mocks for the
        // rest, so the exception can only come from that argument's check.
        Assert.Throws<ArgumentNullException>(() =>
            new EpubContentService(null!, _storageManager.Object, _publicationFileService.Object,
                _contentLoader.Object));
    }

    [Test]
    public void Construction_ThrowsANE_StorageManagerIsNull()
    {
        Assert.Throws<ArgumentNullException>(() =>
            new EpubContentService(_epubContainer.Object, null!, _publicationFileService.Object,
                _contentLoader.Object));
    }

    [Test]
    public void Construction_ThrowsANE_PublicationFileServiceIsNull()
    {
        Assert.Throws<ArgumentNullException>(() =>
            new EpubContentService(_epubContainer.Object, _storageManager.Object, null!, _contentLoader.Object));
    }

    [Test]
    public void Construction_ThrowsANE_ContentLoaderIsNull()
    {
        Assert.Throws<ArgumentNullException>(() =>
            new EpubContentService(_epubContainer.Object, _storageManager.Object, _publicationFileService.Object, null!));
    }

    [Test]
    public void GetRawContent_ThrowsANE_ChapterIsNull()
    {
        var sut = CreateSut();
        // It.IsAny used outside a setup just yields default(CancellationToken).
        Assert.ThrowsAsync<ArgumentNullException>(() => sut.GetRawContent(null!, It.IsAny<CancellationToken>()));
    }

    [Test]
    public void ExtractCover_ThrowsANE_PublicationIsNull()
    {
        var sut = CreateSut();
        Assert.Throws<ArgumentNullException>(() => sut.ExtractCover(null!));
    }

    [Test]
    public void ExtractCover_ReturnNone_ThereIsNoCover()
    {
        // The container hands out the cover finder mock, whose FindCover returns null, modelling
        // an EPUB without a cover item.
        _epubContainer.Setup(x => x.CreateCoverRetriever())
            .Returns(_coverFinder.Object);
        _coverFinder.Setup(x => x.FindCover())
            .Returns((ContentItem?)null);

        var result = CreateSut().ExtractCover(_publication.Object);
        Assert.AreEqual(Option.None<(string source, string destination)>(), result);
    }

    [Test]
    public void ExtractCover_ReturnNone_ClearWasCalledEarlier()
    {
        // Clear is stubbed as a no-op, so the None result must come from the service's own state
        // after Clear rather than from the container.
        _epubContainer.Setup(x => x.Clear());

        var sut = CreateSut();
        sut.Clear();
        var result = sut.ExtractCover(_publication.Object);
        Assert.AreEqual(Option.None<(string source, string destination)>(), result);
    }

    [Test]
    public void LoadChunkContent_ThrowsANE_ParametersAreNull()
    {
        var sut = CreateSut();
        Assert.ThrowsAsync<ArgumentNullException>(() =>
            sut.LoadChunkContent(null!, It.IsAny<Option<ProcessedChapter>>()));
    }

    [Test]
    public async Task LoadChunkContent_DelegatesToContentLoaded()
    {
        // The arguments are placeholders: null, -1, -1, and a null string from It.IsAny. The
        // loader setup matches these same values, so a Some result shows the service forwarded
        // them unchanged.
        var parameters = new ChapterLoadParameters(null!, -1, -1, It.IsAny<string>());
        var processedChapter = Option.None<ProcessedChapter>();

        _contentLoader.Setup(x => x.LoadContent(parameters, processedChapter)).ReturnsAsync(
            Option.Some(new ContentLoadResult(null!, null!, null!, null!, It.IsAny<int>(), It.IsAny<int>())));
        var sut = CreateSut();
        var result = await sut.LoadChunkContent(parameters, processedChapter);

        // Fails on None; the Some payload itself is not inspected.
        result.Match(_ => { }, () => Assert.Fail("result isn't set"));
    }

    [Test]
    public void GetEpubResourceContent_ThrowsANE_PathIsNull()
    {
        var sut = CreateSut();
        Assert.Throws<ArgumentNullException>(() => sut.GetEpubResourceContent(null!));
    }

    [Test]
    public void GetEpubResourceContent_ReturnsNone_ClearWasCalledEarlier()
    {
        _epubContainer.Setup(x => x.Clear());

        var sut = CreateSut();
        sut.Clear();
        var result = sut.GetEpubResourceContent("some path");
        Assert.AreEqual(Option.None<(Stream resourceStream, string resourcePath)>(), result);
    }

    [Test]
    public void GetEpubResourceContent_WhenEpubContentFileExistsAtGivenPath_ReturnsStreamWithFileContent()
    {
        const string contentPath = "images/test_epub_content_file.png";

        _epubContainer.Setup(x => x.GetContentItem(contentPath))
            .Returns(CreateContentItem(contentPath));

        // Holds 256 bytes with values 0 through 255, so every byte value appears once and a
        // truncated or reordered copy would differ.
        var content = Enumerable.Range(0, 256).Select(x => (byte)x).ToArray();
        _epubContainer.Setup(x => x.GetContentStream(contentPath))
            .Returns(new MemoryStream(content));

        var sut = CreateSut();
        var result = sut.GetEpubResourceContent(contentPath);
        Assert.Multiple(() =>
        {
            // NUnit compares streams by content, so a fresh MemoryStream over the same bytes
            // counts as equal to the returned stream.
            result.Match(x => { Assert.AreEqual(new MemoryStream(content), x.resourceStream); },
                () => Assert.Fail("result isn't set"));
            _epubContainer.Verify(x => x.GetContentStream(contentPath), Times.Once);
        });
    }

    [Test]
    public void Clear_DelegatesToEpubContainer()
    {
        _epubContainer.Setup(x => x.Clear());

        var sut = CreateSut();
        sut.Clear();
        _epubContainer.Verify(x => x.Clear());
    }

    /// <summary>
    /// Takes the first non-public, parameterless instance constructor; First throws if ContentItem
    /// has none.
    /// </summary>
    private static ContentItem CreateContentItem() =>
        (ContentItem)typeof(ContentItem)
            .GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)
            .First(c => !c.GetParameters().Any())
            .Invoke([]);

    private static ContentItem CreateContentItem(string archivePath)
    {
        var contentItem = CreateContentItem();
        // SomeNotNull turns a missing ArchivePath property into None, and the item is then
        // returned with ArchivePath unset instead of failing here.
        contentItem.GetType().GetProperty("ArchivePath").SomeNotNull()
            .MatchSome(archivePathProperty => { archivePathProperty.SetValue(contentItem, archivePath); });
        return contentItem;
    }

    /// <summary>
    /// The mocks' Object properties keep returning the same proxies, so setups added after this
    /// call still apply.
    /// </summary>
    private EpubContentService CreateSut() =>
        new(_epubContainer.Object, _storageManager.Object, _publicationFileService.Object, _contentLoader.Object);
}
