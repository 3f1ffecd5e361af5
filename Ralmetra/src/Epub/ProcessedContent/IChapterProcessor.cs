/*
 * Standard chapter processor producing ProcessedChapter, with an optional limit on chunk text
 * length.
 */
using Ralmetra.Core.Epub.Reader;
using Optional;

namespace Ralmetra.Epub.ProcessedContent;

public interface IChapterProcessor : IStandardChapterProcessor<ProcessedChapter>
{
    Option<int> ChunkTextLengthLimit { get; }
}
