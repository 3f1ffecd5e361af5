using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Optional;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Mobile.Sync.Download;

/// <summary>
/// Publishes the state of the service's downloads on DownloadEventStream. A run goes from
/// OnDownloadStarted to OnDownloadFinished, which tells DownloadQueueEmptyStream; each item from
/// OnDownloadStart to its finish, error or cancel, which calls OnDownloadFinish.
/// </summary>
public abstract class ReactiveDownloadService<TE, T> : IReactiveDownloadService<TE, T>
    where TE : ApplicationError
    where T : DownloadItem
{
    private readonly Subject<DownloadInfo<TE, T>> _downloadEvents = new();
    private readonly Subject<Unit> _downloadQueueEmpty = new();
    private readonly HashSet<Guid> _processing = new();
    private volatile bool _isDownloading;

    public IObservable<DownloadInfo<TE, T>> DownloadEventStream => _downloadEvents.AsObservable();

    public IObservable<Unit> DownloadQueueEmptyStream => _downloadQueueEmpty.AsObservable();

    public ISet<Guid> DownloadQueue => GetDownloadQueue();

    public ISet<Guid> GetProcessingQueue()
    {
        lock (_processing)
        {
            return new HashSet<Guid>(_processing);
        }
    }

    public virtual bool IsDownloading => _isDownloading;

    /// <summary>
    /// The ids queued for download.
    /// </summary>
    protected abstract ISet<Guid> GetDownloadQueue();

    protected virtual void OnDownloadStarted() => _isDownloading = true;

    protected virtual void OnDownloadFinished()
    {
        _isDownloading = false;
        _downloadQueueEmpty.OnNext(Unit.Default);
    }

    protected virtual void OnDownloadStart(Guid localId)
    {
        lock (_processing)
        {
            _processing.Add(localId);
        }
    }

    protected virtual void OnDownloadFinish(Guid localId)
    {
        lock (_processing)
        {
            _processing.Remove(localId);
        }
    }

    protected void PublishAddedToQueue(Guid localId) => Publish(DownloadInfo<TE, T>.AddedToQueue(localId));

    protected void PublishDownloading(T source) => Publish(DownloadInfo<TE, T>.Downloading(source));

    protected void PublishFinished(Guid localId) => Finish(DownloadInfo<TE, T>.Finished(localId, Option.None<T>()));

    protected void PublishFinished(T source) => Finish(DownloadInfo<TE, T>.Finished(source.LocalId, source.Some()));

    protected void PublishError(Guid localId, TE error) => Finish(DownloadInfo<TE, T>.Failed(localId, Option.None<T>(), error));

    protected void PublishError(T source, TE error) => Finish(DownloadInfo<TE, T>.Failed(source.LocalId, source.Some(), error));

    protected void PublishCancel(Guid localId) => Finish(DownloadInfo<TE, T>.Cancelled(localId, Option.None<T>()));

    protected void PublishCancel(T source) => Finish(DownloadInfo<TE, T>.Cancelled(source.LocalId, source.Some()));

    private void Finish(DownloadInfo<TE, T> info)
    {
        OnDownloadFinish(info.LocalId);
        Publish(info);
    }

    private void Publish(DownloadInfo<TE, T> info)
    {
        lock (_downloadEvents)
        {
            _downloadEvents.OnNext(info);
        }
    }
}
