using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Epub.ProcessedContent;

/// <summary>
/// A chapter as the mobile chapter processor leaves it: the standard html parts plus the body
/// split into chunks, one of which is current (the one shown in the reader).
/// </summary>
public class ProcessedChapter : SimpleProcessedChapter
{
    private readonly List<ProcessedChapterChunk> _chunks;

    public ProcessedChapter(HtmlContentParts contentParts, IList<ProcessedChapterChunk> chunks, IChapter sourceChapter)
        : base(contentParts, sourceChapter, SumWords(chunks))
    {
        _chunks = chunks.ToList();
    }

    private static int SumWords(IList<ProcessedChapterChunk> chunks)
    {
        if (chunks == null)
        {
            throw new ArgumentNullException(nameof(chunks));
        }

        return chunks.Sum(chunk => chunk.WordsCount);
    }

    public HtmlContentParts HtmlContentParts => ContentParts;

    public IReadOnlyList<ProcessedChapterChunk> Chunks => _chunks;

    public int CurrentChunkIndex { get; private set; }

    public ProcessedChapterChunk CurrentChunk => _chunks[CurrentChunkIndex];

    public bool IsFirstChunk => CurrentChunkIndex == 0;

    public bool IsLastChunk => CurrentChunkIndex >= _chunks.Count - 1;

    /// <summary>
    /// The current chunk's html inside the chapter's head, body tag and closing tags.
    /// </summary>
    public string CurrentChunkHtml => ContentParts.Head + ContentParts.AfterHead + CurrentChunk.Content + ContentParts.Tail;

    /// <summary>
    /// Content follows in this chapter's next chunk or in the next file chapter.
    /// </summary>
    public bool HasNextContent() => !IsLastChunk || SourceChapter.GetNextFileChapter() != null;

    public bool HasPreviousContent() => !IsFirstChunk || SourceChapter.GetPrevFileChapter() != null;

    /// <summary>
    /// Moves one chunk back (previous) or forward; stays put at either end.
    /// </summary>
    public bool MoveToNeighbor(bool previous)
    {
        var index = CurrentChunkIndex + (previous ? -1 : 1);
        if (index < 0 || index >= _chunks.Count)
        {
            return false;
        }

        CurrentChunkIndex = index;
        return true;
    }

    public void MoveToFirstChunk() => CurrentChunkIndex = 0;

    public void MoveToLastChunk() => CurrentChunkIndex = Math.Max(0, _chunks.Count - 1);

    public void MoveToChunkWithPercent(Percent percent) => CurrentChunkIndex = IndexOf(chunk => chunk.IsInsidePercentRange(percent), _chunks.Count - 1);

    public void MoveToChunkWithFilePosition(int filePosition, int fallbackIndex = 0) => CurrentChunkIndex = IndexOf(chunk => chunk.HasFilePosition(filePosition), fallbackIndex);

    public void MoveToChunkWithAnchor(string anchor, int fallbackIndex = 0) => CurrentChunkIndex = IndexOf(chunk => chunk.HasAnchor(anchor), fallbackIndex);

    public bool HasAnchor(string anchor) => _chunks.Any(chunk => chunk.HasAnchor(anchor));

    private int IndexOf(Func<ProcessedChapterChunk, bool> predicate, int fallbackIndex)
    {
        var index = _chunks.FindIndex(chunk => predicate(chunk));
        return index >= 0 ? index : Math.Max(0, Math.Min(fallbackIndex, _chunks.Count - 1));
    }
}
