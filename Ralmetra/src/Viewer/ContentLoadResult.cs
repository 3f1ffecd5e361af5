using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Viewer.TargetPosition;

namespace Ralmetra.Viewer;

/// <summary>
/// A loaded chapter with its current chunk, what the reader does with it (load the chunk's html
/// or only move within the shown chunk) and where to land.
/// </summary>
public class ContentLoadResult
{
    public ContentLoadResult(ProcessedChapter requestedChapter, ContentLoadAction loadAction, EpubTargetPosition targetPosition)
    {
        RequestedChapter = requestedChapter ?? throw new ArgumentNullException(nameof(requestedChapter));
        LoadAction = loadAction;
        TargetPosition = targetPosition ?? throw new ArgumentNullException(nameof(targetPosition));
    }

    public ProcessedChapter RequestedChapter { get; }

    public ContentLoadAction LoadAction { get; }

    public EpubTargetPosition TargetPosition { get; }

    /// <summary>
    /// The html of the requested chapter's current chunk.
    /// </summary>
    public string Html => RequestedChapter.CurrentChunkHtml;
}
