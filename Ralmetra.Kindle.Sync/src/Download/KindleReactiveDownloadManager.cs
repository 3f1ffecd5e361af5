using Daltevan.DownloadManager;

namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// A file download manager for Kindle items whose subclasses tell what happens to each item
/// through the event manager, seen on DownloadEventsStream.
/// </summary>
public abstract class KindleReactiveDownloadManager<T> : BaseFileDownloadManager<T>, IKindleReactiveDownloadManager<T>
    where T : KindleDownloadItem
{
    private readonly IKindleDownloadEventManager<T> _downloadEventManager;

    protected KindleReactiveDownloadManager(IQueueManager<T> queueManager, IKindleDownloadEventManager<T> downloadEventManager)
        : base(queueManager)
    {
        _downloadEventManager = downloadEventManager ?? throw new ArgumentNullException(nameof(downloadEventManager));
    }

    public IObservable<KindleDownloadManagerEvent<T>> DownloadEventsStream => _downloadEventManager.EventsStream;

    protected void PublishDownloadStarted(T item) => _downloadEventManager.OnDownloadStarted(item);

    protected void PublishDownloadProgress(T item, int progress) => _downloadEventManager.OnDownloadProgress(item, progress);

    protected void PublishDownloadFinish(T item) => _downloadEventManager.OnDownloadFinish(item);

    protected void PublishDownloadError(T item, Exception error) => _downloadEventManager.OnDownloadError(item, error);

    protected void PublishDownloadCancel(T item) => _downloadEventManager.OnDownloadCancel(item);
}
