using Optional;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Viewer.TargetPosition;

namespace Ralmetra.Viewer;

/// <summary>
/// Which chapter the reader asks for, why, and where in it to land (none: where the cause puts it).
/// </summary>
public class ChapterLoadParameters
{
    public ChapterLoadParameters(IChapter chapter, ViewerChapterLoadSource source)
        : this(chapter, source, Option.None<EpubTargetPosition>())
    {
    }

    public ChapterLoadParameters(IChapter chapter, ViewerChapterLoadSource source, Option<EpubTargetPosition> targetPosition)
    {
        Chapter = chapter ?? throw new ArgumentNullException(nameof(chapter));
        Source = source;
        TargetPosition = targetPosition;
    }

    public IChapter Chapter { get; }

    public ViewerChapterLoadSource Source { get; }

    public Option<EpubTargetPosition> TargetPosition { get; }
}
