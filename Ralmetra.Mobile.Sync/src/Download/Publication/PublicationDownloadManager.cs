/*
 * Saves publication downloads to local files and reports each item's lifecycle through the base
 * download manager's publish methods. The base class drives the order: OnItemDownloadStarted
 * creates the destination directory, OnStreamReceived opens the file and registers it in
 * _openStreams, OnStreamChunkRead appends each chunk to that registered stream, and a finish,
 * error or cancel callback closes and unregisters it. On finish the file is checked by hash, or by
 * whether the ebook opens, and failed content is deleted and reported as an error. Failed items
 * are put back at the front of the queue while they can retry and the device is connected.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Daltevan.DownloadManager;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Sync.Download.Publication;

public class PublicationDownloadManager : ReactiveDownloadManager<PublicationDownloadItem>, IPublicationDownloadManager
{
    /// <summary>
    /// Storage, connectivity and removal services are resolved once from the given container, while
    /// stream receivers and localized strings come from the global IoCContainer.Instance.
    /// </summary>
    public PublicationDownloadManager(IContainer container)
        : base(new ListQueueManager<PublicationDownloadItem>(), new DownloadEventManager<PublicationDownloadItem>())
    {
        if (container == null)
        {
            throw new ArgumentNullException("container");
        }
        _storageManager = container.Resolve<IExtendedStorageManager>();
        _connectivity = container.Resolve<IConnectivity>();
        _removeFileWorkflow = container.Resolve<IRemoveFileWorkflow>();
    }

    protected override IDownloadStreamReceiver<PublicationDownloadItem> OnDownloadStreamRequested(PublicationDownloadItem downloadItem)
    {
        return IoCContainer.Instance.Resolve<IDownloadStreamReceiver<PublicationDownloadItem>>();
    }

    public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
    {
        try
        {
            this.DebugInfo($"OnStreamChunkRead ChunkLength={e.ChunkLength} StreamOffset={e.StreamOffset}");

            // Chunks for any other item type are skipped without being written.
            if (e.DownloadItem is PublicationDownloadItem item)
            {
                // The indexer throws if OnStreamReceived did not register a stream for this item,
                // and the catch below logs that and rethrows it to the caller.
                _openStreams[item].Write(e.ChunkBuffer, 0, e.ChunkLength);
            }
        }
        catch (Exception ex)
        {
            this.LogWarning($"OnStreamChunkRead exception: {ex}");
            throw;
        }

        return Task.CompletedTask;
    }

    protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<PublicationDownloadItem> e)
    {
        try
        {
            var item = e.DownloadItem;
            this.LogDebug($"OnItemDownloadStarted {item}");

            // The started event is published before the directory check, so a later directory
            // failure is only logged and does not stop the event.
            PublishDownloadStarted(item);

            // Path.GetDirectoryName can return null, and SomeNotNull skips directory creation in
            // that case.
            Path.GetDirectoryName(item.DestinationFileName).SomeNotNull().MatchSome(outputDir =>
            {
                if (_storageManager.DirectoryExists(outputDir))
                {
                    return;
                }

                this.DebugInfo("OnItemDownloadStarted creating directory");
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
            if (e.DownloadItem is not PublicationDownloadItem item)
            {
                return;
            }

            this.DebugInfo($"OnStreamReceived {item}");

            var stream = _storageManager.OpenFileWrite(item.DestinationFileName)!;

            // TryAdd keeps any stream already registered for the item, and later chunks are
            // written to that registered stream.
            _openStreams.TryAdd(item, stream);

            // A seek is only done for a partial resume: offset 0 writes from the start, offset
            // 4096 of a 10000-byte download seeks to 4096, and offset 10000 equals the full size,
            // so no seek is done.
            if (e.StreamStartOffset <= 0 || e.StreamStartOffset == item.UrlInfo!.DownloadSize)
            {
                this.DebugInfo($"OnStreamReceived StreamStartOffset={e.StreamStartOffset}, DownloadSize={item.UrlInfo.DownloadSize} returning");
                return;
            }

            stream.Seek(e.StreamStartOffset, SeekOrigin.Begin);
        }
        catch (Exception exception) when (exception.IsDiskFullException())
        {
            this.LogError("OnStreamReceived exception", exception);
        }
        catch (Exception exception)
        {
            this.LogReport(exception, "OnStreamReceived exception");
        }
    }

    protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<PublicationDownloadItem> e)
    {
        try
        {
            var item = e.DownloadItem;
            this.LogDebug($"OnItemDownloadFinished {item}");

            // The stream is closed before the hash check so the file can be read and holds every
            // written byte.
            CloseFileStream(item);

            if (!_storageManager.CheckFileHash(item.DestinationFileName, item.UrlInfo.FileMeta!.FileHash))
            {
                this.LogDebug("OnItemDownloadFinished file hash is invalid");

                RemoveDownloadedFiles(e, item);
                return;
            }

            // An item whose metadata has no hash is checked instead by whether the ebook can be
            // opened.
            if (e.DownloadItem.UrlInfo.FileMeta.FileHash == null && !item.CanOpenEbook())
            {
                RemoveDownloadedFiles(e, item);
                return;
            }

            PublishDownloadFinish(item);
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "OnItemDownloadFinished exception");
        }
    }

    private void CloseFileStream(PublicationDownloadItem item)
    {
        if (_openStreams.TryRemove(item, out var stream))
        {
            try
            {
                stream.Dispose();
            }
            catch (Exception ex)
            {
                this.LogError("CloseFileStream dispose exception", ex);
            }
        }
    }

    private void RemoveDownloadedFiles(DownloadManagerItemEventArgs<PublicationDownloadItem> e, PublicationDownloadItem item)
    {
        this.DebugInfo($"RemoveDownloadedFiles LocalId={item.LocalId} RemoteId={item.RemoteId}");
        // Content is removed by the item's LocalId. Both failure paths in OnItemDownloadFinished
        // end here with the same localized hash-failure message.
        _removeFileWorkflow.RemovePublicationContent(e.DownloadItem.LocalId, false);
        // Progress is reset to 0 before the error is published, so listeners see the item as not
        // downloaded.
        PublishDownloadProgress(item, 0);
        var ex = new Exception(IoCContainer.Instance.Resolve<ILocalize>().ErrorHashFailed);
        PublishDownloadError(item, ex);
    }

    protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<PublicationDownloadItem> e)
    {
        try
        {
            var item = e.DownloadItem;
            this.LogDebug($"OnItemDownloadError {item}");

            // OnError runs before CanRetry is read, so any change it makes to the item counts in
            // the retry decision.
            item.OnError();

            // The stream is closed before a retry so the retried attempt opens the file again in
            // OnStreamReceived.
            CloseFileStream(item);

            if (item.CanRetry && _connectivity.IsConnected)
            {
                this.LogDebug($"OnItemDownloadError retry SourceUri={item.SourceUri}");
                // The retried item is placed ahead of the other queued items.
                EnqueueOnTop(item);
            }
            else
            {
                PublishDownloadError(item, e.Error);
            }
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "OnItemDownloadError exception");
        }
    }

    protected override void OnItemDownloadProgress(DownloadManagerItemProgressEventArgs<PublicationDownloadItem> e)
    {
        PublicationDownloadItem item = e.DownloadItem;
        this.DebugInfo($"OnItemDownloadProgress RemoteId={item.RemoteId} Progress={e.Progress}");

        // A progress value that is missing is not published.
        e.Progress.ToOption().MatchSome(progress => { PublishDownloadProgress(item, progress); });
    }

    protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<PublicationDownloadItem> e)
    {
        try
        {
            var item = e.DownloadItem;
            this.LogDebug($"OnItemDownloadCancelled {item}");

            CloseFileStream(item);
            PublishDownloadCancel(item);
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "OnItemDownloadCancelled exception");
        }
    }

    private readonly IExtendedStorageManager _storageManager;
    private readonly IConnectivity _connectivity;
    private readonly IRemoveFileWorkflow _removeFileWorkflow;
    /// <summary>
    /// Maps each active item to its open output file. Entries are added in OnStreamReceived and
    /// removed only by CloseFileStream.
    /// </summary>
    private readonly ConcurrentDictionary<PublicationDownloadItem, Stream> _openStreams = new();
}
