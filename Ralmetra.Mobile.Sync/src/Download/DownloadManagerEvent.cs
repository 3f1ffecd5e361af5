using Optional;

namespace Ralmetra.Mobile.Sync.Download;

/// <summary>
/// One callback of a download manager for one item; Progress is set on progress events, Error on
/// error events.
/// </summary>
public class DownloadManagerEvent<T> where T : DownloadItem
{
    public DownloadManagerEvent(DownloadManagerEventType eventType, T source, int progress = 0, Exception error = null)
    {
        EventType = eventType;
        Source = source;
        Progress = progress;
        Error = error.SomeNotNull();
    }

    public DownloadManagerEventType EventType { get; }

    public T Source { get; }

    public Guid LocalId => Source.LocalId;

    public int Progress { get; }

    public Option<Exception> Error { get; }

    public override string ToString() => $"{EventType} {LocalId} {Progress}";
}
