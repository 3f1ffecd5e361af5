/*
 * Saves downloaded sample items to local files and republishes each download's lifecycle events.
 * When a download starts, the manager publishes the start and makes sure the destination folder
 * exists. When the source stream arrives, it deletes any existing destination file, opens a write
 * stream and records it in _openStreams; each chunk read is then written to that stream. The
 * finish, error and cancel handlers close and forget the item's stream before publishing. On
 * error, an item that can retry while the device is connected goes back to the front of the queue
 * instead of reporting the error.
 */
using System.Collections.Concurrent;
using Daltevan.DownloadManager;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Mobile.Sync.Download.Sample;

public class SampleDownloadManager : ReactiveDownloadManager<SampleDownloadItem>, ISampleDownloadManager
{
    private readonly IExtendedStorageManager _storageManager;
    private readonly IConnectivity           _connectivity;
    /// <summary>
    /// Links each item to the file stream its chunks are written to; the event handlers share it.
    /// Entries are added only in OnStreamReceived and removed only through CloseFileStream.
    /// </summary>
    private readonly ConcurrentDictionary<SampleDownloadItem, Stream> _openStreams = new();

    public SampleDownloadManager(IContainer container) : base(
        new ListQueueManager<SampleDownloadItem>(),
        new DownloadEventManager<SampleDownloadItem>())
    {
        if (container is null)
            throw new ArgumentNullException(nameof(container));

        _storageManager = container.Resolve<IExtendedStorageManager>();
        _connectivity   = container.Resolve<IConnectivity>();
    }

    protected override IDownloadStreamReceiver<SampleDownloadItem> OnDownloadStreamRequested(SampleDownloadItem downloadItem)
    {
        // Resolved from the global IoCContainer.Instance on each request, not from the container
        // passed to the constructor.
        return IoCContainer.Instance.Resolve<IDownloadStreamReceiver<SampleDownloadItem>>();
    }

    public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
    {
        try
        {
            this.LogDebug($"{nameof(OnStreamChunkRead)} {nameof(e.ChunkLength)}={e.ChunkLength} {nameof(e.StreamOffset)}={e.StreamOffset}");
            if (e.DownloadItem is SampleDownloadItem item)
            {
                // The indexer throws if no stream was stored for the item, for example when
                // opening the file failed in OnStreamReceived; that exception is logged and
                // rethrown below.
                _openStreams[item].Write(e.ChunkBuffer, 0, e.ChunkLength);
            }
        }
        catch (Exception ex)
        {
            this.LogWarning($"{nameof(OnStreamChunkRead)} exception: {ex}");

            // Unlike the other handlers, this one rethrows, so the caller sees a failed chunk
            // write.
            throw;
        }

        return Task.CompletedTask;
    }

    protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<SampleDownloadItem> e)
    {
        try
        {
            var item = e.DownloadItem;

            this.LogDebug($"{nameof(OnItemDownloadStarted)} {nameof(item.SourceUri)}={item.SourceUri}");

            PublishDownloadStarted(item);

            // GetDirectoryName returns null for a root path or a null name; SomeNotNull then skips
            // creating a directory.
            Path.GetDirectoryName(item.DestinationFileName).SomeNotNull()
                .MatchSome(outputDir =>
                {
                    if (_storageManager.DirectoryExists(outputDir))
                        return;

                    this.LogDebug("OnItemDownloadStarted creating directory");
                    _storageManager.CreateDirectory(outputDir);
                });
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "OnItemDownloadStarted exception");
        }
    }

    protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e)
    {
        try
        {
            if (e.DownloadItem is not SampleDownloadItem item)
                return;

            this.LogDebug($"{nameof(OnStreamReceived)} {nameof(item.SourceUri)}={item.SourceUri}");

            // Clears a file left by an earlier attempt, such as one that failed, before a new
            // write stream is opened for this download.
            _storageManager.TryDeleteFile(item.DestinationFileName);
            var destinationStream = _storageManager.OpenFileWrite(item.DestinationFileName);
            _openStreams.TryAdd(item, destinationStream);
        }
        catch (Exception ex) when (ex.IsDiskFullException())
        {
            // A full disk is only logged as an error, while any other failure goes through
            // LogReport; in both cases no stream is stored.
            this.LogError("OnStreamReceived exception", ex);
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "OnStreamReceived exception");
        }
    }

    protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<SampleDownloadItem> e)
    {
        try
        {
            var item = e.DownloadItem;

            this.LogDebug($"{nameof(OnItemDownloadFinished)} {nameof(item.SourceUri)}={item.SourceUri}");

            CloseFileStream(item);
            PublishDownloadFinish(item);
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "OnItemDownloadFinished exception");
        }
    }

    private void CloseFileStream(SampleDownloadItem item)
    {
        // TryRemove lets this run more than once for the same item: later calls find no entry and
        // do nothing, so the finish, error and cancel handlers can each call it.
        if (_openStreams.TryRemove(item, out var destinationFileStream))
        {
            try
            {
                destinationFileStream.Dispose();
            }
            catch (Exception ex)
            {
                // Failures while disposing are only logged, so the calling handler still goes on
                // to publish its event.
                this.LogError("CloseFileStream dispose exception", ex);
            }
        }
    }

    protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<SampleDownloadItem> e)
    {
        try
        {
            var item = e.DownloadItem;

            this.LogDebug($"{nameof(OnItemDownloadError)} {nameof(item.SourceUri)}={item.SourceUri}");

            item.OnError();

            // Closed before any requeue, so a retried item starts with no entry in _openStreams.
            CloseFileStream(item);

            if (item.CanRetry && _connectivity.IsConnected)
            {
                this.LogDebug($"{nameof(OnItemDownloadError)} retry {nameof(item.SourceUri)}={item.SourceUri}");
                // Puts the item ahead of waiting items and returns early, so subscribers get an
                // error only when no retry is allowed or the device is offline.
                EnqueueOnTop(item);
                return;
            }

            PublishDownloadError(item, e.Error);
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "OnItemDownloadError exception");
        }
    }

    protected override void OnItemDownloadProgress(DownloadManagerItemProgressEventArgs<SampleDownloadItem> e)
    {
        var item = e.DownloadItem;

        this.LogDebug($"{nameof(OnItemDownloadProgress)} {nameof(item.LocalId)}={item.LocalId} {nameof(e.Progress)}={e.Progress}");

        // Publishes progress only when the event carries a value; an empty progress is logged but
        // not passed on.
        e.Progress.ToOption()
            .MatchSome(progress => PublishDownloadProgress(item, progress));
    }

    protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<SampleDownloadItem> e)
    {
        try
        {
            var item = e.DownloadItem;

            this.LogDebug($"{nameof(OnItemDownloadCancelled)} {nameof(item.LocalId)}={item.LocalId} {nameof(item.SourceUri)}={item.SourceUri}");
            CloseFileStream(item);
            PublishDownloadCancel(item);
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "OnItemDownloadCancelled exception");
        }
    }
}
