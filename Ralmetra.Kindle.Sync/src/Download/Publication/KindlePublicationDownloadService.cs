using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Optional;
using Optional.Unsafe;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Extensions;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Download.Publication;

/// <summary>
/// Downloads a Kindle shelf book for the activated Kindle: the sync manager first brings the
/// publication's record and file info up to date, then the server's link to the book (watermarked
/// for this Kindle) goes to the download manager. What happens to each book is told on
/// DownloadEventStream and through KindleSyncEvents; DownloadQueueEmptyStream ticks when no
/// requested book is left.
/// </summary>
public class KindlePublicationDownloadService : IKindlePublicationDownloadService
{
    private readonly IKindleConnectivity _connectivity;
    private readonly IKindleConnectionFactory _connectionFactory;
    private readonly IKindleRealmFactory _kindleRealmFactory;
    private readonly IKindlePublicationFileService _fileService;
    private readonly IKindlePublicationDownloadManager _downloadManager;
    private readonly IContainer _container;

    private readonly Subject<KindleDownloadInfo<KindlePublicationDownloadError, KindlePublicationDownloadItem>> _downloadEvents = new();
    private readonly Subject<Unit> _downloadQueueEmpty = new();
    private readonly HashSet<Guid> _downloading = new();
    private readonly IDisposable _subscription;

    public KindlePublicationDownloadService(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _connectivity = container.Resolve<IKindleConnectivity>();
        _connectionFactory = container.Resolve<IKindleConnectionFactory>();
        _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        _fileService = container.Resolve<IKindlePublicationFileService>();
        _downloadManager = container.Resolve<IKindlePublicationDownloadManager>();
        _subscription = _downloadManager.DownloadEventsStream.Subscribe(HandleDownloadEvent);
    }

    public IObservable<KindleDownloadInfo<KindlePublicationDownloadError, KindlePublicationDownloadItem>> DownloadEventStream => _downloadEvents.AsObservable();

    public ISet<Guid> DownloadQueue
    {
        get
        {
            lock (_downloading)
            {
                return new HashSet<Guid>(_downloading);
            }
        }
    }

    public IObservable<Unit> DownloadQueueEmptyStream => _downloadQueueEmpty.AsObservable();

    /// <summary>
    /// False when the book was not put in the download queue: no network, no such book or no
    /// activated Kindle, already downloaded, or the server refused it (told as a download error).
    /// </summary>
    public bool RequestDownload(long remoteId)
    {
        this.LogDebug($"{nameof(RequestDownload)} {nameof(remoteId)}={remoteId}");
        var publication = _kindleRealmFactory.UseRepository<IKindlePublicationRepository, Option<(Guid LocalId, string Title, bool Exists)>>(
            repository => repository.GetPublicationByRemoteId(remoteId).Map(p => (p.LocalId, p.Title, p.Exists())));
        var serialNumber = _kindleRealmFactory.UseRepository<IKindleSettingsRepository, Option<string>>(
            repository => repository.KindleConfig.SerialNumber).Map(KindleDeviceSerialNumber.Create);
        if (!publication.HasValue || !serialNumber.HasValue)
        {
            return false;
        }

        var (localId, title, exists) = publication.ValueOrFailure();
        if (exists)
        {
            return false;
        }

        if (!_connectivity.IsConnected)
        {
            PublishError(localId, remoteId, title, Option.None<KindlePublicationDownloadItem>(), KindlePublicationDownloadError.NoNetworkError);
            return false;
        }

        lock (_downloading)
        {
            _downloading.Add(localId);
        }

        _downloadEvents.OnNext(KindleDownloadInfo<KindlePublicationDownloadError, KindlePublicationDownloadItem>.AddedToQueue(localId));

        var item = _container.Resolve<IKindleSyncManager>().SyncPublicationContent(localId, Guid.NewGuid()).Wait()
            .MapException(KindlePublicationDownloadError.SyncError)
            .FlatMap(_ => KindleRequestHandler.HandleProtocolError(
                () => CreateDownloadItem(localId, serialNumber.ValueOrFailure()),
                KindlePublicationDownloadError.ProtocolError,
                KindlePublicationDownloadError.GeneralError));

        return item.Match(
            downloadItem =>
            {
                _downloadManager.Enqueue(downloadItem);
                if (!_downloadManager.IsStarted)
                {
                    _downloadManager.Start();
                }

                return true;
            },
            error =>
            {
                PublishError(localId, remoteId, title, Option.None<KindlePublicationDownloadItem>(), error);
                return false;
            });
    }

    /// <summary>
    /// The book's link the server gives this Kindle, to the file where the book's record says
    /// this Kindle's copy stands.
    /// </summary>
    private Option<KindlePublicationDownloadItem, KindlePublicationDownloadError> CreateDownloadItem(Guid localId, KindleDeviceSerialNumber serialNumber)
    {
        return _kindleRealmFactory.UseRepository<IKindlePublicationRepository, Option<KindlePublicationDownloadItem, KindlePublicationDownloadError>>(repository =>
        {
            var publication = repository.GetPublicationById(localId).ValueOrFailure();
            var meta = _connectionFactory.AsLoggedUser(connection => connection.RetrieveDocumentContentMeta(publication));
            var link = meta.Items.OfType<UrlContentRef>().FirstOrDefault(x => x.FileMeta is { Delete: false });
            var destination = _fileService.GetPublicationFileAbsolutePath(publication, serialNumber);
            if (link == null || !destination.HasValue)
            {
                return Option.None<KindlePublicationDownloadItem, KindlePublicationDownloadError>(KindlePublicationDownloadError.NoContentToDownloadError);
            }

            return new KindlePublicationDownloadItem(publication, serialNumber, destination.ValueOrFailure(), link)
                .Some<KindlePublicationDownloadItem, KindlePublicationDownloadError>();
        });
    }

    private void HandleDownloadEvent(KindleDownloadManagerEvent<KindlePublicationDownloadItem> downloadEvent)
    {
        var item = downloadEvent.Source;
        switch (downloadEvent.EventType)
        {
            case KindleDownloadManagerEventType.DownloadStarted:
                _downloadEvents.OnNext(KindleDownloadInfo<KindlePublicationDownloadError, KindlePublicationDownloadItem>.Downloading(item));
                KindleSyncEvents.ContentDownloadStarted.Publish(item);
                break;
            case KindleDownloadManagerEventType.DownloadProgress:
                UpdatePublication(item.LocalId, publication => publication.UpdateDownloadProgress(downloadEvent.Progress));
                KindleSyncEvents.ContentDownloadProgress.Publish(item, downloadEvent.Progress);
                break;
            case KindleDownloadManagerEventType.DownloadFinished:
                UpdatePublication(item.LocalId, publication =>
                {
                    publication.MarkAsDownloaded();
                    publication.Content.MatchSome(content => content.UpdateDownloadStatus(100));
                });
                KindleSyncEvents.ContentDownloadFinished.Publish(item);
                Finish(KindleDownloadInfo<KindlePublicationDownloadError, KindlePublicationDownloadItem>.Finished(item.LocalId, item.Some()));
                break;
            case KindleDownloadManagerEventType.DownloadError:
                PublishError(item.LocalId, item.RemoteId, item.PublicationTitle, item.Some(),
                    KindlePublicationDownloadError.GeneralError(downloadEvent.Error.ValueOr(() => new Exception(downloadEvent.ToString()))));
                break;
            case KindleDownloadManagerEventType.DownloadCancel:
                Finish(KindleDownloadInfo<KindlePublicationDownloadError, KindlePublicationDownloadItem>.Cancelled(item.LocalId, item.Some()));
                break;
        }
    }

    private void UpdatePublication(Guid localId, Action<Db.Publications.Model.IKindlePublication> update) =>
        _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository => repository.GetPublicationById(localId).MatchSome(update));

    private void PublishError(Guid localId, long remoteId, string title, Option<KindlePublicationDownloadItem> item, KindlePublicationDownloadError error)
    {
        this.LogDebug($"{nameof(PublishError)} {nameof(remoteId)}={remoteId} {error}");
        KindleSyncEvents.ContentDownloadError.Publish(remoteId, title ?? string.Empty, error);
        Finish(KindleDownloadInfo<KindlePublicationDownloadError, KindlePublicationDownloadItem>.Failed(localId, item, error));
    }

    /// <summary>
    /// The book leaves the queue; the last one out tells DownloadQueueEmptyStream.
    /// </summary>
    private void Finish(KindleDownloadInfo<KindlePublicationDownloadError, KindlePublicationDownloadItem> info)
    {
        bool empty;
        lock (_downloading)
        {
            _downloading.Remove(info.LocalId);
            empty = _downloading.Count == 0;
        }

        _downloadEvents.OnNext(info);
        if (empty)
        {
            _downloadQueueEmpty.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Drops the waiting books and waits for the one being downloaded to end.
    /// </summary>
    public async Task StopDownload()
    {
        this.LogDebug(nameof(StopDownload));
        _downloadManager.ClearQueue();
        await Task.Run(_downloadManager.WaitForEmptyQueue);
        lock (_downloading)
        {
            _downloading.Clear();
        }

        _downloadQueueEmpty.OnNext(Unit.Default);
    }

    public void Dispose() => _subscription.Dispose();
}
