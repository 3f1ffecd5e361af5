/*
 * Declares chapter loading from parameters, an optional current processed chapter and an optional
 * container, returning an optional result.
 */
using Optional;
using Ralmetra.Epub;

namespace Ralmetra.Viewer
{
    public interface IContentLoader
    {
        Option<ContentLoadResult> LoadContent(
            ChapterLoadParameters parameters,
            Option<Epub.ProcessedContent.ProcessedChapter> currentChapter,
            Option<IExtendedEpubContainer> epubContainer);
    }
}
