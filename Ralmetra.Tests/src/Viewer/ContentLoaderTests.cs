/*
 * Tests ContentLoader.LoadContent, which takes a chapter request, the currently processed chapter
 * and an optional EPUB container, and returns an optional result. That result holds a load action,
 * the chapter with its chunk index set, and a target position. Most tests build a two-chunk
 * ProcessedChapter through the helpers at the end and sometimes move it to its second chunk with
 * MoveToNeighbor(false). They then check whether the loader only evaluates a position in the chunk
 * already shown or reloads HTML for another chunk. Results are read through Map, ValueOr and
 * ValueOrFailure; ValueOrFailure throws when the result is None.
 */
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer;
using Moq;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Tests.Viewer;

[TestFixture]
public class ContentLoaderTests
{
    /// <summary>
    /// Every source but the two that move to a neighbouring chunk: within the current chapter each
    /// of them goes to the requested target.
    /// </summary>
    private static ViewerChapterLoadSource[] _sourceForCurrentChapter = Enum.GetValues<ViewerChapterLoadSource>()
        .Except(new[] { ViewerChapterLoadSource.ShortcutPrevious_PageDown, ViewerChapterLoadSource.ShortcutNext_PageUp }).ToArray();
    /// <summary>
    /// Each test gets a new loader, but all of them wrap the same chapter processor mock, and no
    /// test here configures it.
    /// </summary>
    private ContentLoader CreateSut() => new(_chapterProcessor.Object);

    /// <summary>
    /// NUnit by default runs every test of a fixture on one instance, so this mock is shared across
    /// the tests rather than rebuilt per test.
    /// </summary>
    Mock<IChapterProcessor> _chapterProcessor = new();
    Mock<IExtendedEpubContainer> _epubContainer = null!;
    Mock<Mobile.Db.Settings.ISettingsReader> _settingsReader = null!;
    Mock<Mobile.Db.Settings.Models.IReaderSettings> _readerSettings = null!;
    Mock<Mobile.Db.Settings.Models.IAccountSettings> _accountSettings = null!;
    Mock<Core.Epub.Reader.IHtmlParserFactory> _htmlParserFactory = null!;
    Mock<IMobileProcessState> _mobileProcessState = null!;
    IContainer _container = null!;

    [Test]
    public void Creation_ThrowsANE_ChapterProcessorIsNull()
    {
        // The constructor rejects a null processor right away rather than failing on first use.
        Assert.Throws<ArgumentNullException>(() => new ContentLoader(null!));
    }

    /// <summary>
    /// Both options here are None, which on their own give a None result (see the next test), so
    /// the exception can only come from the null request.
    /// </summary>
    [Test]
    public void LoadContent_ThrowsANE_ParametersAreNull()
    {
        //arrange
        ContentLoader sut = CreateSut();

        //act
        //assert
        Assert.Throws<ArgumentNullException>(() => sut.LoadContent(null!, Option.None<ProcessedChapter>(), Option.None<IExtendedEpubContainer>()));
    }

    [Test]
    public void LoadContent_ProvidesNoResult_CurrentChapterAndEpubContainerAreNone()
    {
        //arrange
        var chapter = new Mock<IChapter>();
        // Outside a setup expression, It.IsAny returns default(T), so the source is the enum's
        // default value; with no current chapter the source makes no difference.
        var request = new ChapterLoadParameters(chapter.Object, It.IsAny<ViewerChapterLoadSource>());
        // The assertion below passes only for None, because Map runs its lambda and yields false
        // only when a value is present.
        ContentLoader sut = CreateSut();

        //act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.None<ProcessedChapter>(), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.IsTrue(result.Map(_ => false).ValueOr(true));
    }

    [Test]
    public void LoadContent_ProvidesLoadHtmlAction_SourceIsPreviousChunk()
    {
        var chapter = new Mock<IChapter>();
        // The chapter is not moved first, yet the expected result is chunk index 1 at 0 percent
        // with an HTML reload, so this source moves forward one chunk.
        var request = new ChapterLoadParameters(chapter.Object, ViewerChapterLoadSource.ShortcutPrevious_PageDown);
        // Default chunks share the same offsets and percent range, so only their order in the list
        // matters to this test.
        ProcessedChapterChunk chunk1 = CreateChunk();
        ProcessedChapterChunk chunk2 = CreateChunk();
        ProcessedChapter currentChapter = CreateProcessedChapter(chapter, new List<ProcessedChapterChunk> { chunk1, chunk2 });

        ContentLoader sut = CreateSut();

        //act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.LoadHtmlString_JavaScriptEvalPostionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        // ValueOr(-1) turns a None result into a plain mismatch against -1 instead of an
        // exception.
        Assert.AreEqual(1, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        // The cast assumes a PercentPosition; any other position kind makes the test throw. Here 0
        // means the start of the newly loaded chunk.
        Assert.AreEqual((Percent)0m, result.Map(r => ((TargetPosition.PercentPosition)r.TargetPosition).Percent).ValueOrFailure());
        // The result must carry the chapter that was passed in, compared with Equals, now pointing
        // at the new chunk index.
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    [Test]
    public void LoadContent_ProvidesLoadHtmlAction_SourceIsNextChunk()
    {
        var chapter = new Mock<IChapter>();
        var request = new ChapterLoadParameters(chapter.Object, ViewerChapterLoadSource.ShortcutNext_PageUp);
        ProcessedChapterChunk chunk1 = CreateChunk();
        ProcessedChapterChunk chunk2 = CreateChunk();
        ProcessedChapter currentChapter = CreateProcessedChapter(chapter, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        // MoveToNeighbor(false) leaves the chapter on its second chunk, index 1; the no-target
        // test below keeps index 1 after the same call. This source then goes back to index 0.
        currentChapter.MoveToNeighbor(false);

        ContentLoader sut = CreateSut();

        //act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.LoadHtmlString_JavaScriptEvalPostionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        Assert.AreEqual(0, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        // A percent of 1 places the view at the end of the previous chunk rather than its start.
        Assert.AreEqual((Percent)1m, result.Map(r => ((TargetPosition.PercentPosition)r.TargetPosition).Percent).ValueOrFailure());
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    [Test]
    public void LoadContent_ProvidesNoResult_LoadingOtherChapterAndEpubContainerIsNone()
    {
        // arrange
        var currentChapterMock = new Mock<IChapter>();
        // HasSameHref returning false makes the request target a different chapter; without a
        // container the loader cannot produce it and returns None.
        currentChapterMock.Setup(x => x.HasSameHref(It.IsAny<string>())).Returns(false);
        var chapter = new Mock<IChapter>();
        chapter.Setup(x => x.Href).Returns("some_file.html");
        var request = new ChapterLoadParameters(chapter.Object, ViewerChapterLoadSource.ProcessPerChunkFirst);
        ProcessedChapterChunk chunk1 = CreateChunk();
        ProcessedChapterChunk chunk2 = CreateChunk();
        ProcessedChapter currentChapter = CreateProcessedChapter(currentChapterMock, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        currentChapter.MoveToNeighbor(false);
        ContentLoader sut = CreateSut();

        // act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.IsTrue(result.Map(_ => false).ValueOr(true));
    }

    /// <summary>
    /// The test runs once for each source in _sourceForCurrentChapter, so every one of those
    /// sources must give the same outcome.
    /// </summary>
    [Test]
    [TestCaseSource(nameof(_sourceForCurrentChapter))]
    public void LoadContent_ProvidesEvalPositionAction_WithNoTargetSpecifiedForCurrentChapter(ViewerChapterLoadSource source)
    {
        // arrange
        var currentChapterMock = new Mock<IChapter>();
        // The request uses the same mock that backs the current chapter, and HasSameHref returns
        // true, so the request counts as the current chapter.
        currentChapterMock.Setup(x => x.HasSameHref(It.IsAny<string>())).Returns(true);
        currentChapterMock.Setup(x => x.Href).Returns("some_file.html");
        var request = new ChapterLoadParameters(currentChapterMock.Object, source);
        ProcessedChapterChunk chunk1 = CreateChunk();
        ProcessedChapterChunk chunk2 = CreateChunk();
        ProcessedChapter currentChapter = CreateProcessedChapter(currentChapterMock, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        currentChapter.MoveToNeighbor(false);
        ContentLoader sut = CreateSut();

        // act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.EvalPositionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        // With no target the loader stays on the chunk already shown (index 1 after the move) and
        // only evaluates position 0 percent, with no reload.
        Assert.AreEqual(1, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        Assert.AreEqual((Percent)0m, result.Map(r => ((TargetPosition.PercentPosition)r.TargetPosition).Percent).ValueOrFailure());
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    [Test]
    [TestCaseSource(nameof(_sourceForCurrentChapter))]
    public void LoadContent_ProvidesEvalPositionAction_TargetPositionIsInCurrentChunkOfCurrentChapter(ViewerChapterLoadSource source)
    {
        // arrange
        var currentChapterMock = new Mock<IChapter>();
        currentChapterMock.Setup(x => x.HasSameHref(It.IsAny<string>())).Returns(true);
        currentChapterMock.Setup(x => x.Href).Returns("some_file.html");
        var targetPosition = 100;
        // The request carries a raw file offset instead of a percent or anchor.
        var request = ChapterLoadParameters.WithTargetFilePosition(currentChapterMock.Object, source, targetPosition);
        // Offset 100 is both chunk1's end and chunk2's start; the expected index 0 means this
        // boundary resolves to chunk1, which is already current, so no reload happens.
        ProcessedChapterChunk chunk1 = CreateChunk(startFileOffset: 0, endFileOffset: 100);
        ProcessedChapterChunk chunk2 = CreateChunk(startFileOffset: 100, endFileOffset: 200);
        ProcessedChapter currentChapter = CreateProcessedChapter(currentChapterMock, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        ContentLoader sut = CreateSut();

        // act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.EvalPositionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        Assert.AreEqual(0, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        // The offset comes back unchanged, not made relative to the chunk's start.
        Assert.AreEqual(targetPosition, result.Map(r => ((TargetPosition.FileOffsetPosition)r.TargetPosition).Offset).ValueOrFailure());
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    [Test]
    [TestCaseSource(nameof(_sourceForCurrentChapter))]
    public void LoadContent_ProvidesLoadHtmlAction_TargetPositionIsInCurrentChapter(ViewerChapterLoadSource source)
    {
        // arrange
        var currentChapterMock = new Mock<IChapter>();
        currentChapterMock.Setup(x => x.HasSameHref(It.IsAny<string>())).Returns(true);
        currentChapterMock.Setup(x => x.Href).Returns("some_file.html");
        // 99 lies inside chunk1 (0–100), while the chapter is moved onto chunk2 below, so the
        // loader must switch to index 0 and reload.
        var targetPosition = 99;
        var request = ChapterLoadParameters.WithTargetFilePosition(currentChapterMock.Object, source, targetPosition);
        ProcessedChapterChunk chunk1 = CreateChunk(startFileOffset: 0, endFileOffset: 100);
        ProcessedChapterChunk chunk2 = CreateChunk(startFileOffset: 100, endFileOffset: 200);
        ProcessedChapter currentChapter = CreateProcessedChapter(currentChapterMock, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        currentChapter.MoveToNeighbor(false);
        ContentLoader sut = CreateSut();

        // act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.LoadHtmlString_JavaScriptEvalPostionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        Assert.AreEqual(0, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        // As with the eval case, the file offset passes through unchanged even though the chunk
        // changes.
        Assert.AreEqual(targetPosition, result.Map(r => ((TargetPosition.FileOffsetPosition)r.TargetPosition).Offset).ValueOrFailure());
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    [Test]
    [TestCaseSource(nameof(_sourceForCurrentChapter))]
    public void LoadContent_ProvidesEvalPositionAction_TargetAnchorIsInCurrentChunkOfCurrentChapter(ViewerChapterLoadSource source)
    {
        // arrange
        var currentChapterMock = new Mock<IChapter>();
        currentChapterMock.Setup(x => x.HasSameHref(It.IsAny<string>())).Returns(true);
        currentChapterMock.Setup(x => x.Href).Returns("some_file.html");
        var targetAnchor = "anchor1";
        // The anchor request is resolved by finding the chunk whose anchor set contains the name.
        var request = ChapterLoadParameters.WithTargetAnchor(currentChapterMock.Object, source, targetAnchor);
        // Only chunk1 holds anchor1; the helper also adds "anchor" to every chunk, so only the
        // specific names tell the chunks apart.
        ProcessedChapterChunk chunk1 = CreateChunk(anchors: new[] { targetAnchor });
        ProcessedChapterChunk chunk2 = CreateChunk(anchors: new[] { "anchor2" });
        ProcessedChapter currentChapter = CreateProcessedChapter(currentChapterMock, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        ContentLoader sut = CreateSut();

        // act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.EvalPositionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        Assert.AreEqual(0, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        Assert.AreEqual(targetAnchor, result.Map(r => ((TargetPosition.AnchorPosition)r.TargetPosition).Anchor).ValueOrFailure());
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    [Test]
    [TestCaseSource(nameof(_sourceForCurrentChapter))]
    public void LoadContent_ProvidesLoadHtmlAction_TargetAnchorIsInCurrentChapter(ViewerChapterLoadSource source)
    {
        // arrange
        var currentChapterMock = new Mock<IChapter>();
        currentChapterMock.Setup(x => x.HasSameHref(It.IsAny<string>())).Returns(true);
        currentChapterMock.Setup(x => x.Href).Returns("some_file.html");
        var targetAnchor = "anchor1";
        var request = ChapterLoadParameters.WithTargetAnchor(currentChapterMock.Object, source, targetAnchor);
        ProcessedChapterChunk chunk1 = CreateChunk(anchors: new[] { "anchor1" });
        ProcessedChapterChunk chunk2 = CreateChunk(anchors: new[] { "anchor2" });
        ProcessedChapter currentChapter = CreateProcessedChapter(currentChapterMock, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        // The move onto chunk2 forces a reload back to chunk1, where anchor1 lives.
        currentChapter.MoveToNeighbor(false);
        ContentLoader sut = CreateSut();

        // act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.LoadHtmlString_JavaScriptEvalPostionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        Assert.AreEqual(0, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        // The anchor is passed through as given, for the view to scroll to.
        Assert.AreEqual(targetAnchor, result.Map(r => ((TargetPosition.AnchorPosition)r.TargetPosition).Anchor).ValueOrFailure());
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    [Test]
    [TestCaseSource(nameof(_sourceForCurrentChapter))]
    public void LoadContent_ProvidesEvalPositionAction_TargetPercentIsInCurrentChunkOfCurrentChapter(ViewerChapterLoadSource source)
    {
        // arrange
        var currentChapterMock = new Mock<IChapter>();
        currentChapterMock.Setup(x => x.HasSameHref(It.IsAny<string>())).Returns(true);
        currentChapterMock.Setup(x => x.Href).Returns("some_file.html");
        // The target is a whole-number chapter percent, read as 0.2 of the chapter. That is
        // chunk1's end, so the chunk-relative value is (0.2 − 0.0) / (0.2 − 0.0) = 1, asserted
        // below, and chunk 0 stays current.
        var targetPercent = 20;
        var request = ChapterLoadParameters.WithTargetPercent(currentChapterMock.Object, source, targetPercent);
        // Percent ranges are chapter fractions from 0 to 1, and the two chunks split the chapter
        // at 0.2.
        ProcessedChapterChunk chunk1 = CreateChunk(startPercent: 0.0m, endPercent: 0.2m);
        ProcessedChapterChunk chunk2 = CreateChunk(startPercent: 0.2m, endPercent: 1.0m);
        ProcessedChapter currentChapter = CreateProcessedChapter(currentChapterMock, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        ContentLoader sut = CreateSut();

        // act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.EvalPositionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        Assert.AreEqual(0, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        Assert.AreEqual((Percent)1m, result.Map(r => ((TargetPosition.PercentPosition)r.TargetPosition).Percent).ValueOrFailure());
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    [Test]
    [TestCaseSource(nameof(_sourceForCurrentChapter))]
    public void LoadContent_ProvidesLoadHtmlAction_TargetPercentIsInCurrentChapter(ViewerChapterLoadSource source)
    {
        // arrange
        var currentChapterMock = new Mock<IChapter>();
        currentChapterMock.Setup(x => x.HasSameHref(It.IsAny<string>())).Returns(true);
        currentChapterMock.Setup(x => x.Href).Returns("some_file.html");
        // 60 becomes 0.6, which falls in chunk2 (0.2–1.0) and gives (0.6 − 0.2) / (1.0 − 0.2) =
        // 0.5. Chunk2 is not the current chunk, so HTML is reloaded.
        var targetPercent = 60;
        var request = ChapterLoadParameters.WithTargetPercent(currentChapterMock.Object, source, targetPercent);
        ProcessedChapterChunk chunk1 = CreateChunk(startPercent: 0.0m, endPercent: 0.2m);
        ProcessedChapterChunk chunk2 = CreateChunk(startPercent: 0.2m, endPercent: 1.0m);
        ProcessedChapter currentChapter = CreateProcessedChapter(currentChapterMock, new List<ProcessedChapterChunk> { chunk1, chunk2 });
        ContentLoader sut = CreateSut();

        // act
        Option<ContentLoadResult> result = sut.LoadContent(request, Option.Some(currentChapter), Option.None<IExtendedEpubContainer>());

        //assert
        Assert.AreEqual(ContentLoadAction.LoadHtmlString_JavaScriptEvalPostionCommand, result.Map(x => x.LoadAction).ValueOrFailure());
        // Index 1 is chunk2; the percent asserted next is relative to that chunk, not to the
        // chapter.
        Assert.AreEqual(1, result.Map(x => x.RequestedChapter.CurrentChunkIndex).ValueOr(-1));
        Assert.AreEqual((Percent)0.5m, result.Map(r => ((TargetPosition.PercentPosition)r.TargetPosition).Percent).ValueOrFailure());
        Assert.AreEqual(currentChapter, result.Map(r => r.RequestedChapter).ValueOrFailure());
    }

    private ProcessedChapter CreateProcessedChapter(Mock<IChapter> chapter)
    {
        return new ProcessedChapter(new HtmlContentParts(string.Empty, string.Empty, string.Empty), new List<ProcessedChapterChunk>(), chapter.Object);
    }

    /// <summary>
    /// The HTML parts are empty strings, since these tests only drive chunk selection; the chunk
    /// list is passed in the order given, which sets the chunk indexes.
    /// </summary>
    private ProcessedChapter CreateProcessedChapter(Mock<IChapter> chapter, IList<ProcessedChapterChunk> chunks)
    {
        return new ProcessedChapter(new HtmlContentParts(string.Empty, string.Empty, string.Empty), chunks, chapter.Object);
    }

    /// <summary>
    /// Defaults cover the whole chapter (offsets 0–100, percent 0–1), so callers override only the
    /// range the test depends on.
    /// </summary>
    private ProcessedChapterChunk CreateChunk(int wordCount = 10, int startFileOffset = 0, int endFileOffset = 100,
        decimal startPercent = 0, decimal endPercent = 1, params string[] anchors)
    {
        HashSet<string> _anchors = anchors.ToHashSet();
        // Every chunk gets "anchor" in addition to any names passed, so no chunk ends up with an
        // empty anchor set.
        _anchors.Add("anchor");
        // The arguments are text, anchors, start and end offsets, 0 and the word count. The
        // configured builder is returned as a ProcessedChapterChunk, which requires the builder to
        // convert to that type.
        return new ProcessedChapterChunk.Builder(string.Empty, _anchors, startFileOffset, endFileOffset, 0, wordCount)
            .WithPercentRange(startPercent, endPercent);
    }
}
