using System.Collections.Concurrent;
using System.Reactive.Linq;
using Optional;
using Optional.Unsafe;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Mobile.Sync.Download.Publication;

/// <summary>
/// Downloads the files of e-books on the shelf: the sync manager first brings the book's record and
/// its file list up to date, then the server's link to each file not yet on the device goes to the
/// download manager, one file after the other. Requests are handled in order on a worker task.
/// </summary>
public class PublicationDownloadService : ReactiveDownloadService<PublicationDownloadError, PublicationDownloadItem>,
                                          IPublicationDownloadService
{
    private readonly IContainer _container;
    private readonly IConnectivity _connectivity;
    private readonly IRealmFactory _realmFactory;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IPublicationFileService _fileService;
    private readonly IPublicationDownloadManager _downloadManager;

    private readonly object _sync = new object();
    private readonly ConcurrentQueue<Guid> _requests = new ConcurrentQueue<Guid>();
    private readonly HashSet<Guid> _cancelled = new HashSet<Guid>();
    private Option<PublicationDownloadItem> _current;
    private bool _isRunning;

    public PublicationDownloadService(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _connectivity = container.Resolve<IConnectivity>();
        _realmFactory = container.Resolve<IRealmFactory>();
        _connectionFactory = container.Resolve<IConnectionFactory>();
        _fileService = container.Resolve<IPublicationFileService>();
        _downloadManager = container.Resolve<IPublicationDownloadManager>();
        ((IReactiveDownloadManager<PublicationDownloadItem>)_downloadManager).DownloadEventsStream
            .ObserveOnTask()
            .Subscribe(HandleDownloadEvent);
    }

    public void RequestDownload(IPublication publication)
    {
        if (publication == null)
        {
            throw new ArgumentNullException(nameof(publication));
        }

        this.LogDebug($"{nameof(RequestDownload)} {publication.LocalId}");
        var localId = publication.LocalId;
        lock (_sync)
        {
            _cancelled.Remove(localId);
            _requests.Enqueue(localId);
            if (_isRunning)
            {
                PublishAddedToQueue(localId);
                return;
            }

            _isRunning = true;
        }

        PublishAddedToQueue(localId);
        OnDownloadStarted();
        Task.Run(HandleNextRequest);
    }

    public void CancelDownload(IPublication publication)
    {
        if (publication == null)
        {
            throw new ArgumentNullException(nameof(publication));
        }

        var localId = publication.LocalId;
        this.LogDebug($"{nameof(CancelDownload)} {localId}");
        bool downloading;
        lock (_sync)
        {
            downloading = _current.Exists(item => item.LocalId == localId);
            if (!downloading && _requests.Contains(localId))
            {
                _cancelled.Add(localId);
            }
        }

        // The file being downloaded is stopped by the manager, which tells its cancel.
        if (downloading)
        {
            _downloadManager.RemoveFromQueue(new PublicationDownloadItem(localId, publication.RemoteId));
        }

        OnCancelDownload();
    }

    /// <summary>
    /// Called after every cancel request, whether or not the book was queued.
    /// </summary>
    protected virtual void OnCancelDownload()
    {
        this.LogDebug($"{nameof(OnCancelDownload)} queued: {DownloadQueue.Count}");
    }

    public async Task StopDownload()
    {
        this.LogDebug(nameof(StopDownload));
        lock (_sync)
        {
            while (_requests.TryDequeue(out var localId))
            {
                _cancelled.Add(localId);
            }
        }

        _downloadManager.ClearQueue();
        await Task.Run(_downloadManager.WaitForEmptyQueue);
    }

    /// <summary>
    /// An unlimited book may be downloaded while the subscription lets its holder read; a library
    /// subscription only reaches the library's books.
    /// </summary>
    public (bool blockDownload, Option<string> errorMessage) CanDownloadUnlimited(Option<bool> isLibraryUnlimited)
    {
        var unlimited = _realmFactory.UseRepository<IUnlimitedInfoRepository, (UnlimitedAccess access, bool canRead, bool isLibrary)>(
            repository =>
            {
                var info = repository.GetCurrent();
                return (info.GetUnlimitedAccess(), info.CanReadUnlimited(), info.IsLibrary);
            });
        if (!unlimited.canRead)
        {
            return (true, (unlimited.access == UnlimitedAccess.NeedSync ? StringResources.err_unlimited_need_sync : StringResources.err_unlimited_access).Some());
        }

        if (unlimited.isLibrary && !isLibraryUnlimited.ValueOr(false))
        {
            return (true, StringResources.CannotAccessUnlimitedPublicationInCurrentSubscription.Some());
        }

        return (false, Option.None<string>());
    }

    protected override ISet<Guid> GetDownloadQueue()
    {
        lock (_sync)
        {
            var queue = new HashSet<Guid>(_requests.Where(id => !_cancelled.Contains(id)));
            _current.MatchSome(item => queue.Add(item.LocalId));
            return queue;
        }
    }

    /// <summary>
    /// Takes the next request; the run ends when none is left.
    /// </summary>
    private void HandleNextRequest()
    {
        Guid localId;
        lock (_sync)
        {
            if (!_requests.TryDequeue(out localId))
            {
                _isRunning = false;
                _cancelled.Clear();
                OnDownloadFinished();
                return;
            }

            if (_cancelled.Remove(localId))
            {
                PublishCancel(localId);
                Task.Run(HandleNextRequest);
                return;
            }
        }

        OnDownloadStart(localId);
        if (!_connectivity.IsConnected)
        {
            PublishError(localId, PublicationDownloadError.NoNetworkError);
            HandleNextRequest();
            return;
        }

        var isDownloaded = _realmFactory.GetById<IPublication, bool>(localId, p => p.IsDownloaded);
        if (!isDownloaded.HasValue)
        {
            PublishError(localId, PublicationDownloadError.MissingPublicationError);
            HandleNextRequest();
            return;
        }

        if (isDownloaded.ValueOrFailure())
        {
            PublishFinished(localId);
            HandleNextRequest();
            return;
        }

        var synced = _container.Resolve<ISyncManager>().SyncPublicationContent(localId, Guid.NewGuid()).Wait();
        synced.Match(
            _ => DownloadNextFile(localId),
            error =>
            {
                PublishError(localId, PublicationDownloadError.SyncError(error));
                HandleNextRequest();
            });
    }

    /// <summary>
    /// Hands the next file of the book not yet on the device to the download manager; with none
    /// left the book is marked downloaded.
    /// </summary>
    private void DownloadNextFile(Guid localId)
    {
        Option<PublicationDownloadItem, PublicationDownloadError> item;
        try
        {
            item = CreateDownloadItem(localId);
        }
        catch (ProtocolException exception)
        {
            item = Option.None<PublicationDownloadItem, PublicationDownloadError>(PublicationDownloadError.ProtocolError(exception));
        }
        catch (Exception exception)
        {
            item = Option.None<PublicationDownloadItem, PublicationDownloadError>(PublicationDownloadError.GeneralError(exception));
        }

        item.Match(
            downloadItem =>
            {
                lock (_sync)
                {
                    _current = downloadItem.Some();
                }

                _downloadManager.Enqueue(downloadItem);
                if (!_downloadManager.IsStarted)
                {
                    _downloadManager.Start();
                }
            },
            error =>
            {
                if (error.ErrorCode == PublicationDownloadError.DownloadErrorCode.AlreadyDownloaded)
                {
                    _realmFactory.Write<IPublication>(localId, publication =>
                    {
                        publication.UpdateDownloadProgress(100);
                        publication.MarkAsDownloaded();
                        publication.UpdateDownloadDate(DateTimeOffset.Now);
                    });
                    PublishFinished(localId);
                }
                else
                {
                    PublishError(localId, error);
                }

                HandleNextRequest();
            });
    }

    /// <summary>
    /// The server's link to the first file of the book's list that is not downloaded yet, saved
    /// where the file service keeps the book's content.
    /// </summary>
    private Option<PublicationDownloadItem, PublicationDownloadError> CreateDownloadItem(Guid localId)
    {
        return _realmFactory.WithRealm(realm =>
        {
            var found = _realmFactory.GetById<IPublication>(realm, localId);
            if (!found.HasValue)
            {
                return Option.None<PublicationDownloadItem, PublicationDownloadError>(PublicationDownloadError.MissingPublicationError);
            }

            var publication = found.ValueOrFailure();
            var content = publication.ContentList.Where(c => !c.IsDownloaded).OrderBy(c => c.Order).FirstOrDefault();
            if (content == null)
            {
                return publication.ContentList.Any()
                    ? Option.None<PublicationDownloadItem, PublicationDownloadError>(PublicationDownloadError.AlreadyDownloadedError)
                    : Option.None<PublicationDownloadItem, PublicationDownloadError>(PublicationDownloadError.NoContentToDownloadError);
            }

            var connection = _connectionFactory.CreateCore();
            var meta = _connectionFactory.AsLoggedUser(_ => connection.RetrieveDocumentContentMeta(publication), connection, false);
            var link = meta?.Items.OfType<UrlContentRef>().FirstOrDefault(x => x.FileMeta != null && !x.FileMeta.Delete && x.FileMeta.Name == content.FileName);
            if (link == null)
            {
                return Option.None<PublicationDownloadItem, PublicationDownloadError>(PublicationDownloadError.NoContentToDownloadError);
            }

            return Option.Some<PublicationDownloadItem, PublicationDownloadError>(
                new PublicationDownloadItem(publication, _fileService.GetContentAbsolutePath(publication, content), link));
        });
    }

    private void HandleDownloadEvent(DownloadManagerEvent<PublicationDownloadItem> downloadEvent)
    {
        var item = downloadEvent.Source;
        switch (downloadEvent.EventType)
        {
            case DownloadManagerEventType.DownloadStarted:
                PublishDownloading(item);
                break;
            case DownloadManagerEventType.DownloadProgress:
                _realmFactory.Write<IPublication>(item.LocalId, publication => publication.UpdateDownloadProgress(downloadEvent.Progress));
                break;
            case DownloadManagerEventType.DownloadFinished:
                _realmFactory.Write<IPublication>(item.LocalId, publication =>
                    publication.ContentList.FirstOrDefault(c => c.FileName == item.UrlInfo.FileMeta.Name).SomeNotNull().MatchSome(content =>
                    {
                        content.UpdateDownloadProgress(100);
                        content.UpdateIsDownloaded(true);
                    }));
                ClearCurrent(item);
                DownloadNextFile(item.LocalId);
                break;
            case DownloadManagerEventType.DownloadError:
                ClearCurrent(item);
                PublishError(item, PublicationDownloadError.GeneralError(downloadEvent.Error.ValueOr(() => new Exception(downloadEvent.ToString()))));
                HandleNextRequest();
                break;
            case DownloadManagerEventType.DownloadCancel:
                ClearCurrent(item);
                PublishCancel(item);
                HandleNextRequest();
                break;
        }
    }

    private void ClearCurrent(PublicationDownloadItem item)
    {
        lock (_sync)
        {
            if (_current.Exists(current => current.LocalId == item.LocalId))
            {
                _current = Option.None<PublicationDownloadItem>();
            }
        }
    }
}
