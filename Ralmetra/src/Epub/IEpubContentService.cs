/*
 * Contract for reading EPUB content: raw chapter text, cover extraction as a temporary and a final
 * path, chunked chapter loading from the currently processed chapter, and resource streams with
 * MIME type looked up by path. Results that can be absent come back as Option values.
 */
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Viewer;
using Optional;

namespace Ralmetra.Epub
{
    public interface IEpubContentService
    {
        Task<string> GetRawContent(Core.Epub.Reader.Container.IChapter chapter, CancellationToken token);

        Option<(string tempFilePath, string filePath)> ExtractCover(IPublication publication);

        Task<Option<ContentLoadResult>> LoadChunkContent(ChapterLoadParameters parameters, Option<ProcessedChapter> currentChapter);

        Option<(Stream content, string mimeType)> GetEpubResourceContent(string path);

        Task Clear();
    }
}
