using Optional;

namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// What a Kindle download manager reports for one item: the kind of event, the progress of a
/// progress event and the exception of an error event.
/// </summary>
public class KindleDownloadManagerEvent<T> where T : KindleDownloadItem
{
    public KindleDownloadManagerEvent(KindleDownloadManagerEventType eventType, T source, int progress = 0, Exception error = null)
    {
        EventType = eventType;
        Source = source;
        Progress = progress;
        Error = error.SomeNotNull();
    }

    public KindleDownloadManagerEventType EventType { get; }

    public T Source { get; }

    public Guid LocalId => Source.LocalId;

    public int Progress { get; }

    public Option<Exception> Error { get; }

    public override string ToString() => $"{EventType} {LocalId} {Progress}";
}
