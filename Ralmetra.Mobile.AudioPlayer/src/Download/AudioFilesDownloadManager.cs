/*
 * Downloads an audiobook's audio files through a priority queue built on a generic file download
 * manager. When an item's stream arrives, a writable file is opened and kept in _openStreams,
 * keyed by destination path. Chunks are written to it, and it is disposed when the download
 * finishes, fails or is cancelled. Progress and completion are saved to the TOC repository and
 * reported to the notification controller. A failure after the stream opened is requeued one
 * priority higher while the network is reported connected. ReorganizeQueue removes the head item
 * and blocks until the cancellation callback rebuilds the queue around a chosen file, signalled
 * through an AutoResetEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.IoC;
using Daltevan.DownloadManager;
using File = System.IO.File;
using Ralmetra.Mobile;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Mobile.AudioPlayer.Download
{
    public class AudioFilesDownloadManager : BaseFileDownloadManager<AudioFileDownloadItem>, IAudioFilesDownloadManager
    {
        /// <summary>
        /// Resolved once in the constructor and used by every callback.
        /// </summary>
        private readonly IContainer _container;
        private readonly IAudioTocRepository _repository;
        private readonly IStorageManager _storageManager;
        private readonly IFileNotificationController _notificationController;
        private readonly ILogService _logService;

        /// <summary>
        /// Starts false and changes only when the connectivity stream emits; it decides whether a
        /// failed download is retried.
        /// </summary>
        private bool _isNetworkConnected;
        /// <summary>
        /// True from ReorganizeQueue until BuildQueue ends. While it is set, a cancellation
        /// rebuilds the queue instead of being reported, and Enqueue sends no per-item
        /// notifications.
        /// </summary>
        private bool _reorganizingQueue;
        /// <summary>
        /// The file ReorganizeQueue wants at the front; BuildQueue reads it and clears it.
        /// </summary>
        private AudioFileDownloadItem _priorityItem;
       
        private string Tag => GetType().ToString();

        /// <summary>
        /// One open stream per destination path, living from OnStreamReceived until finish, error
        /// or cancel.
        /// </summary>
        private readonly Dictionary<string, System.IO.Stream> _openStreams = new Dictionary<string, System.IO.Stream>();
        private readonly object _enqueueLock = new object();
        /// <summary>
        /// ReorganizeQueue waits on it and BuildQueue sets it. If BuildQueue runs before WaitOne,
        /// the event stays signalled and WaitOne returns at once.
        /// </summary>
        private readonly AutoResetEvent _reorganizeSynchronizationEvent = new AutoResetEvent(false);
        private readonly object _reorginizeLock = new object();
        private readonly bool _logOn = false;

        /// <summary>
        /// The base manager gets a priority queue keyed by int; the AudioDownloadPriority values
        /// are cast to that int.
        /// </summary>
        public AudioFilesDownloadManager(IContainer container) : base(new PriorityQueueManager<AudioFileDownloadItem, int>())
        {
            _container = container;
            _repository = _container.Resolve<IAudioTocRepository>();
            _storageManager = _container.Resolve<IStorageManager>();
            _notificationController = _container.Resolve<IFileNotificationController>();
            _logService = _container.Resolve<ILogService>();

            // Keeps _isNetworkConnected current for RemoveOrEnqueue.
            _container.Resolve<INetworkStateService>().ConnectivityChangesStream.Subscribe(OnNetworkStateChanged);
            
        }

        private void OnNetworkStateChanged(ConnectivityStateChangeNotification state)
        {
            _isNetworkConnected = state.IsConnected;

            Log($"OnNetworkStateChanged IsConnected={state.IsConnected}");
        }

        protected override IDownloadStreamReceiver<AudioFileDownloadItem> OnDownloadStreamRequested(AudioFileDownloadItem downloadItem)
        {
            return _container.Resolve<IDownloadStreamReceiver<AudioFileDownloadItem>>();
        }

        protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<AudioFileDownloadItem> e)
        {
            try
            {
                var downloadItem = e.DownloadItem;

                Log($"OnItemDownloadStarted FileIndex={downloadItem.FileIndex}");

                var directory = System.IO.Path.GetDirectoryName(downloadItem.DestinationFileName);
                // GetDirectoryName returns null for a path with no directory part, and creation is
                // then skipped.
                if (directory != null && !_storageManager.DirectoryExists(directory))
                {
                    _storageManager.CreateDirectory(directory);
                }

                // Compares against the item's full size, even when the download resumes partway.
                // For example, 40 MB free for a 50 MB file empties the whole queue and reports low
                // disk space.
                if (_storageManager.GetFreeSpace(e.DownloadItem.DestinationFileName) < downloadItem.Size)
                {
                    RemoveAllFromQueue(GetQueue());
                    _notificationController.NotifyOutOfDiskSpace();
                }
            }
            catch (Exception ex)
            {
                _logService.Warning(Tag, "OnItemDownloadStarted " + ex);
            }
        }

        public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
        {
            try
            {
                var downloadItem = e.DownloadItem;

                Log($"OnStreamChunkRead DestinationFileName={downloadItem.DestinationFileName}");

                // This throws if OnStreamReceived never opened a stream for this path. The
                // exception is logged and rethrown, so the download fails and goes through
                // OnItemDownloadError instead of losing the chunk.
                _openStreams[downloadItem.DestinationFileName].Write(e.ChunkBuffer, 0, e.ChunkLength);
            }
            catch (Exception ex)
            {
                _logService.Warning(Tag, "OnStreamChunkRead " + ex);
                throw;
            }
            return Task.CompletedTask;
        }

        protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e)
        {
            try
            {
                // A non-audio item returns without opening a stream, so later chunk writes for it
                // throw in OnStreamChunkRead.
                var downloadItem = e.DownloadItem as AudioFileDownloadItem;

                Log($"OnStreamReceived FileIndex={downloadItem?.FileIndex}");

                if (downloadItem == null) { return; }

                // Add throws if this path already has a stream; the exception is logged, and the
                // registered stream stays the one that chunks are written to.
                _openStreams.Add(downloadItem.DestinationFileName, _storageManager.OpenFileWrite(downloadItem.DestinationFileName));

                // Seeks only when resuming partway. Offset 0 writes from the start, and an offset
                // equal to Size skips the seek. For example, offset 2048 of a 10000-byte file
                // moves to byte 2048 so new chunks follow the existing bytes.
                if (e.StreamStartOffset > 0 && e.StreamStartOffset != downloadItem.Size)
                {
                    _openStreams[downloadItem.DestinationFileName].Seek(e.StreamStartOffset, System.IO.SeekOrigin.Begin);
                }
            }
            catch (Exception ex)
            {
                _logService.Warning(Tag, "OnStreamReceived " + ex);
            }
        }

        protected override void OnItemDownloadProgress(DownloadManagerItemProgressEventArgs<AudioFileDownloadItem> e)
        {
            var downloadItem = e.DownloadItem;

            Log($"OnItemDownloadProgress FileIndex={downloadItem.FileIndex}, Progress={downloadItem.DownloadProgress}");

            // Only changed values below 100 are saved: 37 to 37 is skipped, and so is 99 to 100.
            // Reaching 100 is recorded once, in OnItemDownloadFinished, together with
            // IsDownloaded.
            if (e.Progress != null &&
                e.Progress != downloadItem.DownloadProgress &&
                e.Progress < 100)
            {
                downloadItem.DownloadProgress = e.Progress.Value;
                _repository.UpdateTocProgress(downloadItem.Dto);
                _notificationController.NotifyAudioFileDownloadChanges(downloadItem);
            }
        }

        protected override void OnQueueEmpty()
        {
            Log("OnQueueEmpty");

            _notificationController.NotifyQueueEmpty();
        }

        protected override void OnQueueItemRemoved(DownloadManagerQueueItemRemovedEventArgs<AudioFileDownloadItem> e)
        {
            var downloadItem = e.DownloadItem;

            Log($"OnQueueItemRemoved FileIndex={downloadItem.FileIndex}, Progress={downloadItem.DownloadProgress}");

            // Items whose RequireNotification was set to false before removal leave the queue
            // without a UI notification, as when Enqueue or EnqueueInTop replaces an entry.
            if (downloadItem.RequireNotification)
            {
                downloadItem.IsInDownloadQueue = false;
                _notificationController.NotifyAudioFileDownloadChanges(downloadItem);
            }
        }

        protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<AudioFileDownloadItem> e)
        {
            var downloadItem = e.DownloadItem;

            Log($"OnItemDownloadFinished FileIndex={downloadItem.FileIndex}, Progress={downloadItem.DownloadProgress}");

            // The file is disposed before IsDownloaded is reported, so it is released by the time
            // listeners see completion.
            var downloadedFile = _openStreams[downloadItem.DestinationFileName];
            if (downloadedFile != null)
            {
                downloadedFile.Dispose();
                _openStreams.Remove(downloadItem.DestinationFileName);
            }
            
            // Set here because OnItemDownloadProgress never stores 100.
            downloadItem.DownloadProgress = 100;
            downloadItem.IsDownloaded = true;
            _repository.UpdateTocProgress(downloadItem.Dto);
            _notificationController.NotifyAudioFileDownloadChanges(downloadItem);
        }

        protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<AudioFileDownloadItem> e)
        {
            var downloadItem = e.DownloadItem;

            Log($"OnItemDownloadError FileIndex={downloadItem.FileIndex}, Progress={downloadItem.DownloadProgress}");

            // With no open stream the failure came before the stream arrived; the item is dropped
            // from the queue without a retry.
            if (!_openStreams.ContainsKey(downloadItem.DestinationFileName))
            {
                downloadItem.IsInDownloadQueue = false;
                _notificationController.NotifyAudioFileDownloadChanges(downloadItem);
                return;
            }

            var downloadedFile = _openStreams[downloadItem.DestinationFileName];
            if (downloadedFile != null)
            {
                downloadedFile.Dispose();
                _openStreams.Remove(downloadItem.DestinationFileName);
            }

            // Only failures that happen after a stream was opened reach the retry logic.
            RemoveOrEnqueue(downloadItem);
        }

        private void RemoveOrEnqueue(AudioFileDownloadItem item)
        {
            if (_isNetworkConnected)
            {
                item.RequireNotification = false;
                // There is no retry limit here. Each failure while connected requeues the file one
                // priority higher, so priority 0 becomes 1, then 2, and so on.
                Enqueue(item.Dto, item.Priority + 1);
            }
            else
            {
                item.IsInDownloadQueue = false;
                _notificationController.NotifyAudioFileDownloadChanges(item);
            }
        }

        /// <summary>
        /// Returns without change when the queue is empty, the file is not queued, or it is already
        /// first. Otherwise it records the target, sets the flag and removes the head. It relies on
        /// that removal producing OnItemDownloadCancelled, which calls BuildQueue and releases the
        /// wait.
        /// </summary>
        public void ReorganizeQueue(int fileIndex, bool downloadAllFiles)
        {
           // Serialises reorganisations, so only one caller waits on the event at a time.
           lock (_reorginizeLock)
            {
                var currentQueue = GetQueue().ToList();

                if (!currentQueue.Any())
                    return;

                var priorityItem = currentQueue.FirstOrDefault(x => x.FileIndex == fileIndex);

                if (priorityItem == null)
                    return;

                var currentItem = currentQueue.FirstOrDefault();
                if (currentItem == null || currentItem.Equals(priorityItem))
                    return;

                _reorganizingQueue = true;
                _priorityItem = priorityItem;
                RemoveFromQueue(currentItem);
                Log("ReorganizeQueue - wait for reorganizing queue to finish");

                _reorganizeSynchronizationEvent.WaitOne();
                Log("ReorganizeQueue - reorganizing queue to finished");
            }
        }

        public AudioFileDownloadItem CreateDownloadItem(AudioTocDto dto, AudioDownloadPriority downloadPriority)
        {
            return CreateDownloadItem(dto, (int)downloadPriority);
        }

        public AudioFileDownloadItem CreateDownloadItem(AudioTocDto dto, int priority = 0)
        {
            // The destination file is the DTO's LocalFilePath.
            return new AudioFileDownloadItem(dto, dto.LocalFilePath, priority);
        }

        public bool HasItemInQueue(AudioTocDto dto)
        {
            return HasItemInQueue(CreateDownloadItem(dto));
        }

        public AudioFileDownloadItem GetItemFromQueue(long audiobookId, int fileIndex)
        {
            // Matches on audiobook id and file index only, whatever the priority.
            return GetQueue().FirstOrDefault(x => x.AudioBookId == audiobookId && x.FileIndex == fileIndex);
        }

        protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<AudioFileDownloadItem> e)
        {
            Log($"OnItemDownloadCancelled FileIndex={e.DownloadItem?.FileIndex}, Progress={e.DownloadItem?.DownloadProgress}");

            // During a reorganisation the cancelled head is not reported as leaving the queue;
            // BuildQueue puts it back instead.
            if (_reorganizingQueue)
            {
                BuildQueue(e.DownloadItem);
                return;
            }

            var downloadItem = e.DownloadItem;
            if (downloadItem == null) { return; }

            Log($"OnItemDownloadCancelled FileIndex={downloadItem.FileIndex}, Progress={downloadItem.DownloadProgress}");

            // No stream is open when the item was cancelled before its stream arrived.
            if (_openStreams.TryGetValue(downloadItem.DestinationFileName, out var downloadedFile))
            {
                downloadedFile.Dispose();
                _openStreams.Remove(downloadItem.DestinationFileName);
            }
            downloadItem.IsInDownloadQueue = false;
            _notificationController.NotifyAudioFileDownloadChanges(downloadItem);
        }

        /// <summary>
        /// Takes a snapshot, clears the queue, adds the removed head back, and enqueues the
        /// reordered list. The flag is cleared only after all enqueues, so they send no per-item
        /// notifications. The waiting ReorganizeQueue is released last.
        /// </summary>
        private void BuildQueue(AudioFileDownloadItem removedItem)
        {
            var currentQueue = GetQueue().ToList();
            ClearQueue();
            currentQueue.Add(removedItem);
            BuildNewQueue(currentQueue, _priorityItem).ForEach(item =>
            {
                Enqueue(item);
            });

            _priorityItem = null;
            _reorganizingQueue = false;
            _reorganizeSynchronizationEvent.Set();
        }

        /// <summary>
        /// Every item is recreated, so its earlier priority is discarded. With files 3, 4, 5, 6 and
        /// 7 queued and target 5, the result is 5 (Immediate), 6 (High), 7 (Normal), then 3 and 4
        /// (Normal), in that order.
        /// </summary>
        private IEnumerable<AudioFileDownloadItem> BuildNewQueue(List<AudioFileDownloadItem> currentQueue, AudioFileDownloadItem priorityItem)
        {
            var newQueue = new List<AudioFileDownloadItem>();
            currentQueue.Remove(priorityItem);
            newQueue.Add(CreateDownloadItem(priorityItem.Dto, AudioDownloadPriority.Immediate));

            var nextItem = currentQueue.FirstOrDefault(x => x.FileIndex == priorityItem.FileIndex + 1);
            if (nextItem != null)
            {
                currentQueue.Remove(nextItem);
                newQueue.Add(CreateDownloadItem(nextItem.Dto, AudioDownloadPriority.High));
            }

            currentQueue.Where(x => x.FileIndex > priorityItem.FileIndex + 1).OrderBy(x => x.FileIndex).ToList().ForEach(item =>
            {
                newQueue.Add(CreateDownloadItem(item.Dto, AudioDownloadPriority.Normal));
            });

            currentQueue.Where(x => x.FileIndex < priorityItem.FileIndex + 1).OrderBy(x => x.FileIndex).ToList().ForEach(item =>
            {
                newQueue.Add(CreateDownloadItem(item.Dto, AudioDownloadPriority.Normal));
            });

            return newQueue;
        }

        public void Enqueue(long audioId, IAudioFileModel item, AudioDownloadPriority priority)
        {
            // A file with no local TOC entry is silently not queued.
            var localTocItem = _repository.GetAudioToc(audioId, item.Number);
            if (localTocItem == null)
            {
                return;
            }
            Enqueue(CreateDownloadItem(localTocItem, priority));
        }

        public void Enqueue(IAudioTocItemModel item, AudioDownloadPriority priority)
        {
            Enqueue(CreateDownloadItem(item.Dto, priority));
        }

        public void Enqueue(AudioTocDto item, AudioDownloadPriority priority)
        {
            Enqueue(CreateDownloadItem(item, priority));
        }

        /// <summary>
        /// If an equal item is already queued with a lower priority, that entry is removed first.
        /// The flags are set on the incoming item whatever base.Enqueue returns, and the base
        /// result is what the caller gets.
        /// </summary>
        public override bool Enqueue(AudioFileDownloadItem downloadItem)
        {
            bool result = false;

            Log($"Enqueue FileIndex={downloadItem.FileIndex}, Progress={downloadItem.DownloadProgress}");

            lock (_enqueueLock)
            {
                var queueItem = GetQueue().FirstOrDefault(x => x.Equals(downloadItem));
                if (queueItem != null && queueItem.Priority < downloadItem.Priority)
                {
                    // Prevents OnQueueItemRemoved from reporting the item as leaving while it is
                    // being replaced.
                    downloadItem.RequireNotification = false;
                    RemoveFromQueue(downloadItem);
                }

                downloadItem.RequireNotification = true;
                downloadItem.IsInDownloadQueue = true;
                result = base.Enqueue(downloadItem);
                
                Log($"Enqueue result{result} FileIndex={downloadItem.FileIndex}, Progress={downloadItem.DownloadProgress}");

                // Skipped while BuildQueue is refilling the queue.
                if(!_reorganizingQueue)
                {
                    _notificationController.NotifyAudioFileDownloadChanges(downloadItem);
                }
            }

            return result;

        }

        /// <summary>
        /// The new priority is at least 100 and one above the current maximum once that reaches
        /// 100. An empty queue or a maximum of 5 gives 100, and a maximum of 100 gives 101.
        /// </summary>
        public void EnqueueInTop(AudioTocDto dto)
        {
            Log($"EnqueueInTop Dto FileIndex={dto.FileIndex}, Progress={dto.DownloadProgress}");

            var queue = GetQueue().ToList();
            var maxPriority = queue.Any() ? queue.Max(x => x.Priority) : 0;
            var priority = maxPriority >= 100 ? maxPriority + 1 : 100;

            var queueItem = CreateDownloadItem(dto, priority);
            // Contains relies on item equality, so an existing entry for the same file is replaced
            // by the higher-priority one.
            if (queue.Contains(queueItem))
            {
                queueItem.RequireNotification = false;
                RemoveFromQueue(queueItem);
            }
            
            queueItem.RequireNotification = true;
            Enqueue(queueItem);

            // The earlier head comes from the snapshot taken before the new item was added. It is
            // removed and enqueued again with its own priority, so it stays queued behind the new
            // top item.
            var currentItem = queue.FirstOrDefault();
            if (currentItem != null && !currentItem.Equals(queueItem) && HasItemInQueue(currentItem))
            {
                RemoveFromQueue(currentItem);
                Enqueue(currentItem);
            }
        }

        public void EnqueueInTop(long audioId, IAudioFileModel item)
        {
            Log($"EnqueueInTop audioId item FileIndex={item.Number}");

            var localTocItem = _repository.GetAudioToc(audioId, item.Number);
            if (localTocItem != null)
            {
                EnqueueInTop(localTocItem);
            }
        }

        /// <summary>
        /// Used by RemoveOrEnqueue to requeue a failed file at a raised priority.
        /// </summary>
        private void Enqueue(AudioTocDto item, int priority)
        {
            Enqueue(CreateDownloadItem(item, priority));
        }

        /// <summary>
        /// _logOn is fixed at false, so this writes nothing.
        /// </summary>
        private void Log(string message)
        {
            if (_logOn)
            {
                _logService.Debug(Tag, message);
            }
        }
    }
}
