using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.Sync.Download;

/// <summary>
/// A file download manager whose subclasses publish what happens to each item on
/// DownloadEventsStream.
/// </summary>
public abstract class ReactiveDownloadManager<T> : BaseFileDownloadManager<T>, IReactiveDownloadManager<T>
    where T : DownloadItem
{
    private readonly IDownloadEventManager<T> _eventManager;

    protected ReactiveDownloadManager(IQueueManager<T> queueManager, IDownloadEventManager<T> eventManager)
        : base(queueManager)
    {
        _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
    }

    public IObservable<DownloadManagerEvent<T>> DownloadEventsStream => _eventManager.EventsStream;

    protected void PublishDownloadStarted(T item) => _eventManager.OnDownloadStarted(item);

    protected void PublishDownloadFinish(T item) => _eventManager.OnDownloadFinish(item);

    protected void PublishDownloadError(T item, Exception error) => _eventManager.OnDownloadError(item, error);

    protected void PublishDownloadProgress(T item, int progress) => _eventManager.OnDownloadProgress(item, progress);

    protected void PublishDownloadCancel(T item) => _eventManager.OnDownloadCancel(item);
}
