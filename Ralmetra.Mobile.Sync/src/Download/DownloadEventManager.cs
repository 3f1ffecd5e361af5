using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.Sync.Download;

/// <summary>
/// Turns the download manager's callbacks into events on one stream.
/// </summary>
public class DownloadEventManager<T> : IDownloadEventManager<T> where T : DownloadItem
{
    private readonly Subject<DownloadManagerEvent<T>> _events = new();

    public IObservable<DownloadManagerEvent<T>> EventsStream => _events.AsObservable();

    public void OnDownloadStarted(T source) => Publish(new(DownloadManagerEventType.DownloadStarted, source));

    public void OnDownloadFinish(T source) => Publish(new(DownloadManagerEventType.DownloadFinished, source));

    public void OnDownloadError(T source, Exception e) => Publish(new(DownloadManagerEventType.DownloadError, source, error: e));

    public void OnDownloadProgress(T source, int progress) => Publish(new(DownloadManagerEventType.DownloadProgress, source, progress));

    public void OnDownloadCancel(T source) => Publish(new(DownloadManagerEventType.DownloadCancel, source));

    private void Publish(DownloadManagerEvent<T> downloadEvent)
    {
        lock (_events)
        {
            _events.OnNext(downloadEvent);
        }
    }
}
