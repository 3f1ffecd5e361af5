using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// Puts a Kindle download manager's callbacks on one event stream, one event at a time.
/// </summary>
public class KindleDownloadEventManager<T> : IKindleDownloadEventManager<T> where T : KindleDownloadItem
{
    private readonly Subject<KindleDownloadManagerEvent<T>> _eventsSubject = new();

    public IObservable<KindleDownloadManagerEvent<T>> EventsStream => _eventsSubject.AsObservable();

    public void OnDownloadStarted(T source) => Emit(KindleDownloadManagerEventType.DownloadStarted, source);

    public void OnDownloadFinish(T source) => Emit(KindleDownloadManagerEventType.DownloadFinished, source);

    public void OnDownloadError(T source, Exception e) => Emit(KindleDownloadManagerEventType.DownloadError, source, error: e);

    public void OnDownloadProgress(T source, int progress) => Emit(KindleDownloadManagerEventType.DownloadProgress, source, progress);

    public void OnDownloadCancel(T source) => Emit(KindleDownloadManagerEventType.DownloadCancel, source);

    private void Emit(KindleDownloadManagerEventType eventType, T source, int progress = 0, Exception error = null)
    {
        var downloadEvent = new KindleDownloadManagerEvent<T>(eventType, source, progress, error);
        lock (_eventsSubject)
        {
            _eventsSubject.OnNext(downloadEvent);
        }
    }
}
