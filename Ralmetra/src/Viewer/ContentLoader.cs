using Optional;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Viewer.TargetPosition;

namespace Ralmetra.Viewer;

/// <summary>
/// Loads a chapter for the reader: moves within the chapter already processed, or processes the
/// requested one from the book, and picks the chunk and the position to show.
/// </summary>
public class ContentLoader : IContentLoader
{
    private readonly IChapterProcessor _chapterProcessor;

    public ContentLoader(IChapterProcessor chapterProcessor)
    {
        _chapterProcessor = chapterProcessor ?? throw new ArgumentNullException(nameof(chapterProcessor));
    }

    public Option<ContentLoadResult> LoadContent(
        ChapterLoadParameters parameters,
        Option<ProcessedChapter> currentChapter,
        Option<IExtendedEpubContainer> epubContainer)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        return currentChapter
            .Filter(chapter => chapter.SourceChapter.HasSameHref(parameters.Chapter.Href))
            .Map(chapter => LoadFromCurrentChapter(parameters, chapter))
            .Else(() => epubContainer.Map(container => LoadOtherChapter(parameters, container)));
    }

    private static ContentLoadResult LoadFromCurrentChapter(ChapterLoadParameters parameters, ProcessedChapter chapter)
    {
        switch (parameters.Source)
        {
            case ViewerChapterLoadSource.PreviousChunk when chapter.MoveToNeighbor(true):
                return new ContentLoadResult(chapter, ContentLoadAction.LoadHtml, new PercentPosition(1m));
            case ViewerChapterLoadSource.NextChunk when chapter.MoveToNeighbor(false):
                return new ContentLoadResult(chapter, ContentLoadAction.LoadHtml, new PercentPosition(0m));
        }

        var shownChunk = chapter.CurrentChunkIndex;
        var target = parameters.TargetPosition.ValueOr(new PercentPosition(0m));
        MoveToTarget(chapter, target);
        var action = chapter.CurrentChunkIndex == shownChunk ? ContentLoadAction.EvalTargetPosition : ContentLoadAction.LoadHtml;
        return new ContentLoadResult(chapter, action, target);
    }

    private ContentLoadResult LoadOtherChapter(ChapterLoadParameters parameters, IExtendedEpubContainer container)
    {
        var processState = new MobileProcessState(string.Empty);
        var chapter = _chapterProcessor.Process(new ProcessorArgs(parameters.Chapter, container), processState, new HTMLParserFactory());

        // Going back from the next chapter lands at this one's end.
        var target = parameters.TargetPosition.ValueOr(
            parameters.Source == ViewerChapterLoadSource.PreviousChapter
                ? new PercentPosition(1m)
                : new PercentPosition(0m));
        MoveToTarget(chapter, target);
        return new ContentLoadResult(chapter, ContentLoadAction.LoadHtml, target);
    }

    private static void MoveToTarget(ProcessedChapter chapter, EpubTargetPosition target)
    {
        switch (target)
        {
            case PercentPosition percent when percent.Percent == (Percent)1m:
                chapter.MoveToLastChunk();
                break;
            case PercentPosition percent:
                chapter.MoveToChunkWithPercent(percent.Percent);
                break;
            case AnchorPosition anchor:
                chapter.MoveToChunkWithAnchor(anchor.Anchor, chapter.CurrentChunkIndex);
                break;
            case FileOffsetPosition offset:
                chapter.MoveToChunkWithFilePosition(offset.Offset, chapter.CurrentChunkIndex);
                break;
        }
    }
}
