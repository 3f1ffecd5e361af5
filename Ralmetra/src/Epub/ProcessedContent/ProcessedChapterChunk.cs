using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Epub.ProcessedContent;

/// <summary>
/// One piece of a processed chapter's body: its wrapped html, the anchors (element ids) it holds,
/// the file offsets and word numbers it spans and its share of the chapter in percent.
/// </summary>
public sealed class ProcessedChapterChunk
{
    private ProcessedChapterChunk(Builder builder, Percent startPercent, Percent endPercent)
    {
        Content = builder.Content;
        Anchors = builder.Anchors;
        StartFileOffset = builder.StartFileOffset;
        EndFileOffset = builder.EndFileOffset;
        StartFileOffsetIndex = builder.StartWordNo;
        WordsCount = builder.WordsCount;
        PercentRange = (startPercent, endPercent);
    }

    public string Content { get; }

    public IReadOnlyCollection<string> Anchors { get; }

    public int StartFileOffset { get; }

    public int EndFileOffset { get; }

    /// <summary>
    /// Number of the chunk's first word in the chapter.
    /// </summary>
    public int StartFileOffsetIndex { get; }

    public int WordsCount { get; }

    public (Percent Start, Percent End) PercentRange { get; }

    /// <summary>
    /// Both ends are inclusive.
    /// </summary>
    public bool HasFilePosition(int filePosition) => filePosition >= StartFileOffset && filePosition <= EndFileOffset;

    /// <summary>
    /// A link's "#anchor" matches the element id "anchor".
    /// </summary>
    public bool HasAnchor(string anchor)
    {
        if (anchor == null)
        {
            throw new ArgumentNullException(nameof(anchor));
        }

        return Anchors.Contains(anchor.TrimStart('#'));
    }

    public bool IsInsidePercentRange(Percent percent) => percent >= PercentRange.Start && percent <= PercentRange.End;

    /// <summary>
    /// Collects a chunk while the chapter is processed; its percent range is known only once the
    /// whole chapter is counted.
    /// </summary>
    public sealed class Builder
    {
        public Builder(string content, HashSet<string> anchors, int startFileOffset, int endFileOffset, int startWordNo, int wordsCount)
        {
            if (wordsCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(wordsCount));
            }

            Content = content ?? throw new ArgumentNullException(nameof(content));
            Anchors = anchors ?? throw new ArgumentNullException(nameof(anchors));
            StartFileOffset = startFileOffset;
            EndFileOffset = endFileOffset;
            StartWordNo = startWordNo;
            WordsCount = wordsCount;
        }

        public string Content { get; }
        public HashSet<string> Anchors { get; }
        public int StartFileOffset { get; }
        public int EndFileOffset { get; }
        public int StartWordNo { get; }
        public int WordsCount { get; }

        public ProcessedChapterChunk WithPercentRange(decimal startPercent, decimal endPercent)
        {
            if (endPercent < startPercent)
            {
                throw new ArgumentOutOfRangeException(nameof(endPercent));
            }

            return new ProcessedChapterChunk(this, (Percent)startPercent, (Percent)endPercent);
        }
    }
}
