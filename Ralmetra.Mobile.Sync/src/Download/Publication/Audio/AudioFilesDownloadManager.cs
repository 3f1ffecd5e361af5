/*
 * Downloads audio files from a priority queue and writes each received chunk into a stream held
 * per destination file name. The base class drives it through hooks: start checks space,
 * stream-received opens the file, chunk-read writes, and progress, finish, error and cancel
 * publish events and update the notification controller. Failed items that still have retries are
 * re-enqueued at a higher priority number. ReorganizeQueue replaces the queue contents by removing
 * the current item, then blocking until the resulting cancellation rebuilds the queue in
 * BuildQueue and hands back what was added and removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltevan.DownloadManager;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;
using Optional.Collections;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Sync.Download.Publication.Audio
{
    public class AudioFilesDownloadManager : ReactiveDownloadManager<AudioFileDownloadItem>, IAudioFilesDownloadManager
    {
        /// <summary>
        /// Open write streams keyed by DestinationFileName, so there is at most one per
        /// destination. An entry exists from OnStreamReceived until CloseFileStream, and a second
        /// open for the same name makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<string, Stream> _openStreams = new Dictionary<string, Stream>();
        private readonly IExtendedStorageManager _storageManager;
        private readonly IAudioFileNotificationController _notificationController;
        private readonly IConnectivity _connectivity;
        private readonly object _enqueueLock = new object();
        /// <summary>
        /// Handshake for a reorganization: ReorganizeQueue waits on it and BuildQueue sets it once
        /// the new result is stored.
        /// </summary>
        private readonly AutoResetEvent _reorganizeSynchronizationEvent = new AutoResetEvent(false);
        private readonly object _reorganizeLock = new object();
        /// <summary>
        /// True from the moment ReorganizeQueue removes the current item until BuildQueue finishes.
        /// While set, a cancellation rebuilds the queue and Enqueue skips its per-item
        /// notification.
        /// </summary>
        private bool _reorganizingQueue;
        /// <summary>
        /// Requested files handed from ReorganizeQueue to BuildQueue; reset to empty after each
        /// rebuild.
        /// </summary>
        private IEnumerable<AudioFileDownloadItem> _filesToEnqueue = Enumerable.Empty<AudioFileDownloadItem>();
        /// <summary>
        /// Result written by BuildQueue and read, then cleared, by the thread waiting in
        /// ReorganizeQueue.
        /// </summary>
        private Option<ReorganizeQueueResult> _reorganizationResult = Option.None<ReorganizeQueueResult>();

        /// <summary>
        /// The base receives a priority queue keyed by an int priority and an event manager. The
        /// three services are resolved once from the given container.
        /// </summary>
        public AudioFilesDownloadManager(IContainer container) : base(
            new PriorityQueueManager<AudioFileDownloadItem, int>(), new DownloadEventManager<AudioFileDownloadItem>())
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _storageManager = container.Resolve<IExtendedStorageManager>();
            _notificationController = container.Resolve<IAudioFileNotificationController>();
            _connectivity = container.Resolve<IConnectivity>();
        }

        /// <summary>
        /// Each stream request resolves a fresh receiver from the global container rather than from
        /// the container passed to the constructor.
        /// </summary>
        protected override IDownloadStreamReceiver<AudioFileDownloadItem> OnDownloadStreamRequested(
            AudioFileDownloadItem downloadItem)
        {
            return IoCContainer.Instance.Resolve<IDownloadStreamReceiver<AudioFileDownloadItem>>();
        }

        /// <summary>
        /// Prepares a started download: consumes one retry, publishes the start, ensures the target
        /// directory exists and checks free space. Exceptions are only logged, so a failure here
        /// never stops the download from proceeding.
        /// </summary>
        protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<AudioFileDownloadItem> e)
        {
            try
            {
                var downloadItem = e.DownloadItem;

                // Every attempt uses one retry, and RemoveOrEnqueue drops the item at zero. For
                // example, RetryLeft 2 becomes 1 on the first start, the item is re-enqueued after
                // a failure, becomes 0 on the second start, and a further failure removes it.
                downloadItem.RetryLeft--;
                this.LogDebug(string.Concat(nameof(OnItemDownloadStarted), " ", nameof(downloadItem.FileIndex), "=",
                    downloadItem.FileIndex));
                PublishDownloadStarted(downloadItem);

                // GetDirectoryName can return null, for example for a root path; SomeNotNull then
                // skips directory creation.
                Path.GetDirectoryName(downloadItem.DestinationFileName)
                    .SomeNotNull()
                    .MatchSome(outputDir =>
                    {
                        if (_storageManager.DirectoryExists(outputDir))
                        {
                            return;
                        }

                        this.DebugInfo("OnItemDownloadStarted creating directory " + outputDir);
                        _storageManager.CreateDirectory(outputDir);
                    });

                var freeSpace = _storageManager.GetFreeSpace(e.DownloadItem.DestinationFileName);

                // Example: 30 MB free for a 50 MB file fails this check, and then the whole queue
                // is emptied, not only this item.
                if (freeSpace >= downloadItem.Size)
                {
                    return;
                }

                this.DebugInfo(nameof(OnItemDownloadStarted) + " " + nameof(freeSpace) + "=" + freeSpace + " < " +
                               downloadItem.Size);
                RemoveAllFromQueue(GetQueue());
            }
            catch (Exception ex)
            {
                this.LogWarning($"{nameof(OnItemDownloadStarted)} exception: {ex}");
            }
        }

        /// <summary>
        /// Writes run synchronously, so a completed task is returned. Exceptions are logged and
        /// rethrown so the base class sees the failed chunk.
        /// </summary>
        public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
        {
            try
            {
                var downloadItem = e.DownloadItem;
                this.DebugInfo(nameof(OnStreamChunkRead) + " " + nameof(e.ChunkLength) + "=" + e.ChunkLength + " " +
                               nameof(e.StreamOffset) + "=" + e.StreamOffset + " " + nameof(downloadItem.DestinationFileName) + "=" +
                               downloadItem.DestinationFileName);
                WriteToFileStream(downloadItem, e.ChunkBuffer, e.ChunkLength);
            }
            catch (Exception ex)
            {
                this.LogWarning($"{nameof(OnStreamChunkRead)} exception: {ex}");
                throw;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the destination file each time a stream arrives; chunks then go through
        /// WriteToFileStream. Items of another type are ignored.
        /// </summary>
        protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e)
        {
            try
            {
                if (!(e.DownloadItem is AudioFileDownloadItem audioFileDownloadItem))
                {
                    return;
                }

                this.DebugInfo(nameof(OnStreamReceived) + " " + nameof(audioFileDownloadItem.FileIndex) + "=" +
                               audioFileDownloadItem.FileIndex);
                var fileStream = OpenFileStream(audioFileDownloadItem);

                // A nonzero start offset means the download resumes. With Size 5000, an offset of
                // 1000 seeks to byte 1000, while an offset of 0 or 5000 leaves the stream where
                // OpenFileWrite placed it.
                if (e.StreamStartOffset <= 0 || e.StreamStartOffset == audioFileDownloadItem.Size)
                {
                    this.DebugInfo(nameof(OnStreamReceived) + " " + nameof(e.StreamStartOffset) + "=" +
                                   e.StreamStartOffset + ", " + nameof(audioFileDownloadItem.Size) + "=" +
                                   audioFileDownloadItem.Size + " returning");
                    return;
                }

                fileStream.Seek(e.StreamStartOffset, SeekOrigin.Begin);
            }
            catch (Exception ex) when (ex.IsDiskFullException())
            {
                this.LogError($"{nameof(OnStreamReceived)} exception", ex);
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(OnStreamReceived)} exception");
            }
        }

        protected override void OnItemDownloadProgress(DownloadManagerItemProgressEventArgs<AudioFileDownloadItem> e)
        {
            var item = e.DownloadItem;

            this.DebugInfo(nameof(OnItemDownloadProgress) + " " + nameof(item.FileIndex) + "=" + item.FileIndex + " " +
                           nameof(e.Progress) + "=" + e.Progress);

            // Progress is published and the notification refreshed only when the event carries a
            // progress value.
            e.Progress.ToOption().MatchSome(progress =>
            {
                PublishDownloadProgress(item, progress);
                _notificationController.OnAudioFileDownloadChange(item);
            });
        }

        /// <summary>
        /// Closes the stream before checking the file, so the check runs on a file no longer open
        /// for writing. A file that cannot be opened as audio is deleted, its progress is reset,
        /// and it is retried or dropped with the localized hash-failed error.
        /// </summary>
        protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<AudioFileDownloadItem> e)
        {
            var item = e.DownloadItem;

            this.LogDebug(nameof(OnItemDownloadFinished) + " " + nameof(item.FileIndex) + "=" + item.FileIndex);
            CloseFileStream(item);

            if (!item.CanOpenAudioFile())
            {
                this.LogDebug($"{nameof (OnItemDownloadFinished)} file is invalid");
                RemoveNotValidFile(item);
                RemoveOrEnqueue(item,
                    new Exception(IoCContainer.Instance.Resolve<ILocalize>().ErrorHashFailed));
                return;
            }

            PublishDownloadFinish(item);
            _notificationController.OnAudioFileDownloadChange(item, true);
        }

        /// <summary>
        /// A failed delete is only logged, and progress is reset to 0 either way.
        /// </summary>
        private void RemoveNotValidFile(AudioFileDownloadItem item)
        {
            try
            {
                _storageManager.DeleteFile(item.DestinationFileName);
            }
            catch (Exception ex)
            {
                this.LogWarning($"{nameof (RemoveNotValidFile)} unable to remove file", ex);
            }

            PublishDownloadProgress(item, 0);
        }

        /// <summary>
        /// Decides between giving up and retrying. Content-preparing and disk-full errors are never
        /// retried. An error with no open stream failed before any data arrived and is only
        /// reported. Any other error closes the stream and goes to RemoveOrEnqueue.
        /// </summary>
        protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<AudioFileDownloadItem> e)
        {
            var item = e.DownloadItem;
            
            this.LogDebug(nameof(OnItemDownloadError) + " " + nameof(item.FileIndex) + "=" + item.FileIndex);

            if (e.Error.IsContentPreparingError())
            {
                CloseFileStream(item);

                // Published with the audiobook's local id and file index so listeners can identify
                // which file could not be prepared.
                SynchronizeEvents.PreparingContentError.Publish(e.DownloadItem.AudiobookLocalId,
                    e.DownloadItem.FileIndex);

                NotifyRemovedWithError(item, e.Error);

                return;
            }

            if (e.Error.IsDiskFullException())
            {
                CloseFileStream(item);

                NotifyRemovedWithError(item, e.Error);

                return;
            }

            if (!HasOpenedFileStream(item))
            {
                NotifyRemovedWithError(item, e.Error);
                return;
            }

            CloseFileStream(item);

            RemoveOrEnqueue(item, e.Error);
        }

        private Stream OpenFileStream(IFileDownloadItem item)
        {
            var fileStream = _storageManager.OpenFileWrite(item.DestinationFileName);
            _openStreams.Add(item.DestinationFileName, fileStream);
            return fileStream;
        }

        /// <summary>
        /// Returns quietly when no stream is open. The entry is removed even if Dispose throws, so
        /// HasOpenedFileStream reports false afterwards.
        /// </summary>
        private void CloseFileStream(IFileDownloadItem item)
        {
            if (!HasOpenedFileStream(item))
            {
                return;
            }

            try
            {
                _openStreams[item.DestinationFileName].Dispose();
            }
            catch (Exception ex)
            {
                this.LogError($"{nameof (CloseFileStream)} dispose exception", ex);
            }

            _openStreams.Remove(item.DestinationFileName);
        }

        /// <summary>
        /// Relies on OnStreamReceived having opened the stream; with no entry, the dictionary
        /// indexer throws KeyNotFoundException, which OnStreamChunkRead rethrows.
        /// </summary>
        private void WriteToFileStream(IFileDownloadItem item, byte[] chunkBuffer, int chunkLength)
        {
            _openStreams[item.DestinationFileName].Write(chunkBuffer, 0, chunkLength);
        }

        private bool HasOpenedFileStream(IFileDownloadItem item)
        {
            return _openStreams.ContainsKey(item.DestinationFileName);
        }

        /// <summary>
        /// With retries left, a connected device, and an error other than a wrong password, the
        /// item is re-enqueued with its priority number raised by one and its enqueue notification
        /// turned off. Otherwise the error is published; only the exhausted-retry case also removes
        /// the item from the queue.
        /// </summary>
        private void RemoveOrEnqueue(AudioFileDownloadItem item, Exception downloadError)
        {
            if (item.RetryLeft <= 0)
            {
                NotifyRemovedWithError(item, downloadError);
                RemoveFromQueue(item);
                return;
            }

            if (_connectivity.IsConnected && !downloadError.IsWrongPasswordError())
            {
                item.RequireNotification = false;
                this.Enqueue(item, item.Priority + 1);
            }
            else
            {
                NotifyRemovedWithError(item, downloadError);
            }
        }

        private void NotifyRemovedWithError(AudioFileDownloadItem item, Exception downloadError)
        {
            PublishDownloadError(item, downloadError);
            _notificationController.OnAudioFileDownloadChange(item);
        }

        /// <summary>
        /// Closes the stream and publishes the cancel. During a reorganization, the cancelled item
        /// is passed to BuildQueue, which finishes the rebuild and releases ReorganizeQueue.
        /// </summary>
        protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<AudioFileDownloadItem> e)
        {
            this.DebugInfo(nameof(OnItemDownloadCancelled));

            e.DownloadItem.SomeNotNull().MatchSome(item =>
            {
                this.LogDebug(nameof(OnItemDownloadCancelled) + " " + nameof(item.FileIndex) + "=" + item.FileIndex);
                CloseFileStream(item);
                PublishDownloadCancel(item);
                _notificationController.OnAudioFileDownloadChange(item);

                if (_reorganizingQueue)
                {
                    BuildQueue(e.DownloadItem);
                }
            });
        }

        /// <summary>
        /// Serialized by _enqueueLock. An equal item already queued with a lower priority number is
        /// removed first, without notification, and then the item is enqueued with notification
        /// required.
        /// </summary>
        public override bool Enqueue(AudioFileDownloadItem downloadItem)
        {
            this.DebugInfo(nameof(Enqueue) + " " + nameof(downloadItem.FileIndex) + "=" + downloadItem.FileIndex +
                           nameof(downloadItem.Priority) + "=" + downloadItem.Priority);
            lock (_enqueueLock)
            {
                // Example: queued with priority 1, re-enqueued with 3, so the old entry is removed
                // and the item added again. Queued with 3 and enqueued with 1, nothing is removed
                // and base.Enqueue decides what happens.
                Option<AudioFileDownloadItem> itemInQueue = GetQueue().FirstOrNone(x => x.Equals(downloadItem))
                    .Filter(x => x.Priority < downloadItem.Priority);

                itemInQueue.MatchSome(_ =>
                {
                    downloadItem.RequireNotification = false;
                    RemoveFromQueue(downloadItem);
                });

                downloadItem.RequireNotification = true;
                var result = base.Enqueue(downloadItem);
                this.DebugInfo(nameof(Enqueue) + " " + nameof(result) + "=" + result + " " +
                               nameof(downloadItem.FileIndex) + "=" + downloadItem.FileIndex);

                // Skipped during a reorganization so the rebuilt queue does not raise one
                // notification per re-added file.
                if (!_reorganizingQueue)
                {
                    _notificationController.OnAudioFileDownloadChange(downloadItem);
                }

                return result;
            }
        }

        /// <summary>
        /// Only one reorganization runs at a time because of the lock. Returns None without changes
        /// when the queue is empty or its first entry is null. Otherwise it blocks the caller until
        /// BuildQueue signals, and the wait has no timeout.
        /// </summary>
        public Option<ReorganizeQueueResult> ReorganizeQueue(IEnumerable<AudioFileDownloadItem> filesToDownload)
        {
            if (filesToDownload is null)
            {
                throw new ArgumentNullException(nameof(filesToDownload));
            }

            lock (_reorganizeLock)
            {
                // Materialized so the input is enumerated only once and can be kept for
                // BuildQueue.
                var filesToDownloadList = filesToDownload.ToList();

                this.DebugInfo(nameof(ReorganizeQueue) + nameof(filesToDownload) + "=[" +
                               string.Join(",", filesToDownloadList.Select(x => x.FileIndex)) + "]");
                var queue = GetQueue().ToList();

                if (queue.IsEmpty())
                {
                    this.DebugInfo(nameof(ReorganizeQueue) + " current queue is empty, returning");
                    return Option.None<ReorganizeQueueResult>();
                }

                var currentItem = queue.FirstOrDefault();
                if (currentItem == null)
                {
                    this.DebugInfo(nameof(ReorganizeQueue) + " current queue item does not exist, returning");
                    return Option.None<ReorganizeQueueResult>();
                }
                
                _filesToEnqueue = filesToDownloadList;
                _reorganizingQueue = true;
                // Removing the current item is what leads to the cancellation that calls
                // BuildQueue; the flag and file list must be set before this line.
                RemoveFromQueue(currentItem);

                this.DebugInfo(nameof(ReorganizeQueue) + " - wait for reorganizing queue to finish");
                _reorganizeSynchronizationEvent.WaitOne();

                this.DebugInfo(nameof(ReorganizeQueue) + " - reorganizing queue to finished");
                var result = _reorganizationResult;
                _reorganizationResult = Option.None<ReorganizeQueueResult>();
                return result;
            }
        }

        /// <summary>
        /// Rebuilds the queue from _filesToEnqueue. Requested files already queued, or equal to the
        /// cancelled item, are kept; requested files not found are reported as new; queued items
        /// not requested are reported as removed. Example: queue A (current), B, C and request [B,
        /// D] give new [D], removed C and A, and the queue becomes B, D.
        /// </summary>
        private void BuildQueue(AudioFileDownloadItem removedItem)
        {
            if (removedItem == null)
            {
                throw new ArgumentNullException(nameof(removedItem));
            }

            this.DebugInfo(nameof(BuildQueue) + " " + nameof(removedItem) + "." + nameof(removedItem.FileIndex) + "=" +
                           removedItem.FileIndex);

            var currentQueue = GetQueue().ToList();
            ClearQueue();

            // Keyed by LocalId; ToDictionary throws ArgumentException if two queued items share
            // one.
            var currentQueueItems = currentQueue.ToDictionary(x => x.LocalId, x => x);
            
            // The cancelled item is usually gone from the queue already, so it is added back here
            // to be counted as kept or removed.
            if (!currentQueueItems.ContainsKey(removedItem.LocalId))
            {
                currentQueueItems[removedItem.LocalId] = removedItem;
            }
            
            var filesToEnqueue = _filesToEnqueue.ToList();
            var newAddedItems = new List<AudioFileDownloadItem>();

            foreach (var file in filesToEnqueue)
            {
                if (currentQueueItems.ContainsKey(file.LocalId))
                {
                    currentQueueItems.Remove(file.LocalId);
                }
                else
                {
                    newAddedItems.Add(file);
                }
            }

            var removedItems = currentQueueItems.Select(x => x.Value).ToList();
            // Requested files are enqueued in the given order while _reorganizingQueue is still
            // true, which suppresses their individual notifications.
            filesToEnqueue.ForEach(item => Enqueue(item));

            this.DebugInfo(nameof(BuildQueue) + " reorganization result " + nameof(newAddedItems) + "=[" +
                           string.Join(",", newAddedItems.Select(x => x.FileIndex)) + "] " + nameof(removedItems) +
                           "=[" +
                           string.Join(",", removedItems.Select(x => x.FileIndex)) + "]");

            _filesToEnqueue = Enumerable.Empty<AudioFileDownloadItem>();
            // The result is stored before the event is set so the waiting ReorganizeQueue thread
            // reads it; the flag is also cleared first so later cancellations no longer trigger a
            // rebuild.
            _reorganizationResult = new ReorganizeQueueResult(newAddedItems, removedItems).Some();
            _reorganizingQueue = false;
            _reorganizeSynchronizationEvent.Set();
        }
    }
}
