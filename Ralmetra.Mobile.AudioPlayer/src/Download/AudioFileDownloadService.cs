/*
 * Turns audiobook download requests into entries in a shared download queue held by the download
 * manager, and starts the background download service when the manager reports it is not running.
 * Priorities are set relative to the file the listener asked for. The repository's
 * table-of-contents entries supply the files that are not yet downloaded. Most public operations
 * return cold observables: their queue changes happen only when subscribed, each subscription
 * repeats them, and they emit one Unit and then complete. Some guards, such as the pending-file
 * lookup or a duplicate-priority check, run at call time instead and return an empty observable
 * that completes without a value.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Core.Utils.Client.Extensions;

#endregion

namespace Ralmetra.Mobile.AudioPlayer.Download
{
    public class AudioFileDownloadService : IAudioFileDownloadService
    {
        private readonly IDownloadServiceController _downloadServiceController;
        private readonly IAudioFilesDownloadManager _audioFilesDownloadManager;
        private readonly IAudioTocRepository _audioTocRepository;
        private readonly ILogService _logService;

        /// <summary>
        /// Uses the runtime type name, so a derived class logs under its own name.
        /// </summary>
        private string Tag
        {
            get { return GetType().Name; }
        }

        public AudioFileDownloadService(IDownloadServiceController downloadServiceController,
            IAudioFilesDownloadManager audioFilesDownloadManager,
            IAudioTocRepository audioTocRepository,
            ILogService logService)
        {
            _downloadServiceController = downloadServiceController;
            _audioFilesDownloadManager = audioFilesDownloadManager;
            _audioTocRepository = audioTocRepository;
            _logService = logService;
        }

        /// <summary>
        /// A fileIndex of -1 means no particular file was requested. The pending list is read now,
        /// at call time, so every subscription reuses that snapshot even if files finish
        /// downloading later.
        /// </summary>
        public IObservable<Unit> OnAudioRequest(IVersionInfo audioInfo, int fileIndex = -1,
            bool downloadAllFiles = true)
        {
            _logService.Debug(Tag, string.Format("OnAudioRequest audioInfoId: {0}, fileIndex: {1}, downloadAllFiles: {2}",
                audioInfo.DocumentId, fileIndex, downloadAllFiles));
            var toc = _audioTocRepository.GetTocsForAudioBookId(audioInfo.DocumentId)
                .Where(x => !x.IsDownloaded)
                .ToList();
            // When every file is already downloaded, the observable completes without emitting,
            // and no queue change or service start takes place.
            if (!toc.Any())
            {
                _logService.Debug(Tag, "OnAudioRequest no audio toc");
                return Observable.Empty<Unit>();
            }
            return Observable.Create<Unit>(obs =>
            {
                // Existing entries for this book are removed first, so the new priorities replace
                // them instead of sitting beside them.
                ClearQueue(audioInfo.DocumentId);
                _logService.Debug(Tag, "OnAudioRequest enqueuing files");
                if (downloadAllFiles)
                {
                    EnqueueAllFiles(fileIndex, toc);
                }
                else
                {
                    // With fileIndex -1 this branch enqueues nothing, yet the entries of other
                    // books are still dropped and the service is still started below.
                    EnqueueAllPriorityFiles(fileIndex, toc);
                }
                // Runs after enqueueing, so the queue ends up holding only this book's files.
                RemoveDownloadItemsFromOtherBooks(audioInfo.DocumentId);

                _logService.Debug(Tag, "OnAudioRequest check if download service is started");
                if (!_audioFilesDownloadManager.IsStarted)
                {
                    _logService.Debug(Tag, "OnAudioRequest starting download service");
                    _downloadServiceController.StartDownloadService();
                }
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Removes queued entries whose book id differs from audioId, and does nothing when there
        /// are none.
        /// </summary>
        private void RemoveDownloadItemsFromOtherBooks(long audioId)
        {
            var otherBooksItems = _audioFilesDownloadManager.GetQueue().Where(x => x.AudioBookId != audioId).ToList();
            if (otherBooksItems.Any())
            {
                _audioFilesDownloadManager.RemoveAllFromQueue(otherBooksItems);
            }
        }

        /// <summary>
        /// Queues the requested file as Immediate and the one after it as High. Either is skipped
        /// if it is absent from the pending list, for example because it is already downloaded. For
        /// fileIndex 3, only entries 3 and 4 are touched.
        /// </summary>
        private void EnqueueAllPriorityFiles(int fileIndex, List<AudioTocDto> toc)
        {
            if (fileIndex == -1)
            {
                return;
            }
            var fileItem = toc.FirstOrDefault(x => x.FileIndex == fileIndex);
            if (fileItem != null)
            {
                _audioFilesDownloadManager.Enqueue(fileItem, AudioDownloadPriority.Immediate);
            }
            fileItem = toc.FirstOrDefault(x => x.FileIndex == fileIndex + 1);
            if (fileItem != null)
            {
                _audioFilesDownloadManager.Enqueue(fileItem, AudioDownloadPriority.High);
            }
        }

        /// <summary>
        /// With fileIndex 3 and pending entries 1 to 6, entry 3 goes in as Immediate and 4 as High.
        /// Then 5 and 6 go in as Normal, and 1 and 2 as Low, in that call order. The strict bounds
        /// keep 3 and 4 out of the later passes, because the priority call already queued them.
        /// </summary>
        private void EnqueueAllFiles(int fileIndex, List<AudioTocDto> toc)
        {
            if (fileIndex != -1)
            {
                EnqueueAllPriorityFiles(fileIndex, toc);
                toc.Where(x => x.FileIndex > (fileIndex + 1)).ForEach(item =>
                {
                    _audioFilesDownloadManager.Enqueue(item, AudioDownloadPriority.Normal);
                });

                toc.Where(x => x.FileIndex < fileIndex).ForEach(item =>
                {
                    _audioFilesDownloadManager.Enqueue(item, AudioDownloadPriority.Low);
                });
            }
            else
            {
                // Without a requested file, every pending entry is queued as Normal, in list
                // order.
                toc.ForEach(item =>
                {
                    _audioFilesDownloadManager.Enqueue(item, AudioDownloadPriority.Normal);
                });
            }
        }

        /// <summary>
        /// Filters by book id. The result is copied into a list before removal, so the manager's
        /// queue is not being enumerated while it changes.
        /// </summary>
        private void ClearQueue(long audioId)
        {
            var queue = _audioFilesDownloadManager.GetQueue().Where(x => x.AudioBookId == audioId).ToList();
            if (queue.Any())
            {
                _audioFilesDownloadManager.RemoveAllFromQueue(queue);
            }
        }

        public bool HasItemInQueue(AudioTocDto dto)
        {
            return _audioFilesDownloadManager.HasItemInQueue(dto);
        }

        public AudioFileDownloadItem GetItemFromQueue(long audioBookId, int fileIndex)
        {
            return _audioFilesDownloadManager.GetItemFromQueue(audioBookId, fileIndex);
        }

        public bool HasItemInQueueWithPriority(long audioBookId, int fileIndex, AudioDownloadPriority priority)
        {
            // An entry counts when its stored numeric priority is equal to or higher than the
            // requested one, so an entry at a higher priority also satisfies the check.
            return _audioFilesDownloadManager.GetQueue()
                .Any(x => x.AudioBookId == audioBookId && x.FileIndex == fileIndex && x.Priority >= (int)priority);
        }

        public bool HasItemInQueueWithPriority(AudioTocDto dto, AudioDownloadPriority priority)
        {
            // Builds a probe item only for the equality comparison against queued items, which
            // relies on the download item's Equals implementation.
            var item = _audioFilesDownloadManager.CreateDownloadItem(dto, 0);
            return _audioFilesDownloadManager.GetQueue().Any(x => x.Equals(item) && x.Priority >= (int) priority);
        }

        public IObservable<Unit> OnDownloadSingleItem(AudioTocDto dto, AudioDownloadPriority priority)
        {
            // Checked at call time. If the file is already queued at this priority or higher,
            // nothing is enqueued and the result completes empty.
            if (HasItemInQueueWithPriority(dto, priority))
            {
                return Observable.Empty<Unit>();
            }
            return Observable.Create<Unit>(obs =>
            {
                _audioFilesDownloadManager.Enqueue(dto, priority);

                if (!_audioFilesDownloadManager.IsStarted)
                {
                    _downloadServiceController.StartDownloadService();
                }
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> OnDownloadSingleItem(long audioBookId, IAudioFileModel item,
            AudioDownloadPriority priority)
        {
            // Same rule as the table-of-contents overload, but keyed by book id and the file
            // model's Number.
            if (HasItemInQueueWithPriority(audioBookId, item.Number, priority))
            {
                return Observable.Empty<Unit>();
            }

            return Observable.Create<Unit>(obs =>
            {
                _audioFilesDownloadManager.Enqueue(audioBookId, item, priority);

                if (!_audioFilesDownloadManager.IsStarted)
                {
                    _downloadServiceController.StartDownloadService();
                }
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> RemoveItemFromQueue(AudioTocDto dto)
        {
            // Membership is checked at call time. The removal itself happens on subscription,
            // using a freshly created probe item matched by equality.
            if (!HasItemInQueue(dto))
            {
                return Observable.Empty<Unit>();
            }

            return Observable.Create<Unit>(obs =>
            {
                var item = _audioFilesDownloadManager.CreateDownloadItem(dto, 0);
                _audioFilesDownloadManager.RemoveFromQueue(item);
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> RemoveItemsForAudiobook(long documentId)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Removes only this book's entries and leaves the download service running.
                ClearQueue(documentId);
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> RemoveNotPriorityItemsFromQueue(long documentId)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Drops the entries of every other book first. Then it rereads the queue and
                // removes this book's entries whose numeric priority is below 10, leaving only its
                // higher-priority ones.
                var otherBooksItems = _audioFilesDownloadManager.GetQueue().Where(x => x.AudioBookId!= documentId).ToList();
                if (otherBooksItems.Any())
                {
                    _audioFilesDownloadManager.RemoveAllFromQueue(otherBooksItems);
                }
                var notPriorityItems = _audioFilesDownloadManager.GetQueue().Where(x => x.AudioBookId == documentId && x.Priority < 10).ToList();
                if (notPriorityItems.Any())
                {
                    _audioFilesDownloadManager.RemoveAllFromQueue(notPriorityItems);
                }
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> RemoveAllItemsFromQueue()
        {
            return Observable.Create<Unit>(obs =>
            {
                // Calls the parameterless overload, which removes every entry regardless of book.
                ClearQueue();
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        private void ClearQueue()
        {
            var queue = _audioFilesDownloadManager.GetQueue().ToList();
            if (queue.Any())
            {
                _audioFilesDownloadManager.RemoveAllFromQueue(queue);
            }
        }

        public IObservable<Unit> MoveItemToTop(long audioBookId, IAudioFileModel item)
        {
            return Observable.Create<Unit>(obs =>
            {
                // The manager decides where the item goes. This method only makes sure the service
                // runs afterwards.
                _audioFilesDownloadManager.EnqueueInTop(audioBookId, item);

                if (!_audioFilesDownloadManager.IsStarted)
                {
                    _downloadServiceController.StartDownloadService();
                }
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> DownloadAllChapters(IVersionInfo audioInfo)
        {
            // Unlike OnAudioRequest, this keeps the existing queue and the entries of other books,
            // and only adds files.
            var toc = _audioTocRepository.GetTocsForAudioBookId(audioInfo.DocumentId)
                .Where(x => !x.IsDownloaded)
                .ToList();

            if (!toc.Any())
            {
                return Observable.Empty<Unit>();
            }

            return Observable.Create<Unit>(obs =>
            {
                foreach (var file in toc)
                {
                    // A file already queued at Low's numeric value or higher keeps its existing
                    // entry. Otherwise it is added as Normal.
                    if(HasItemInQueueWithPriority(audioInfo.DocumentId, file.FileIndex, AudioDownloadPriority.Low))
                    {
                        continue;
                    }
                    _audioFilesDownloadManager.Enqueue(file, AudioDownloadPriority.Normal);
                }

                if (!_audioFilesDownloadManager.IsStarted)
                {
                    _downloadServiceController.StartDownloadService();
                }

                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> ReorganizeDownloadQueue(int fileIndex, bool downloadAllFiles)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Passes both arguments straight to the manager. No service start happens here.
                _audioFilesDownloadManager.ReorganizeQueue(fileIndex, downloadAllFiles);
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public void StopDownloadService()
        {
            // Stops the service directly without touching the queue.
            _downloadServiceController.StopDownloadService();
        }

        public IEnumerable<AudioFileDownloadItem> GetDownloadQueue(long audioBookId)
        {
            // The book filter is deferred, so it runs when the caller enumerates the result.
            return _audioFilesDownloadManager.GetQueue().Where(x => x.AudioBookId == audioBookId);
        }

        public IObservable<Unit> StopDownloadAudio(long audioBookId)
        {
            return Observable.Create<Unit>(async (obs) =>
            {
                // Takes all table-of-contents entries, downloaded or not. Queued items are then
                // matched by destination file name against these local paths rather than by book
                // id.
                var tocs = _audioTocRepository.GetTocsForAudioBookId(audioBookId).ToList();
                var tocsPaths = tocs.Select(toc => toc.LocalFilePath);

                var itemsToRemove = _audioFilesDownloadManager.GetQueue().Where(item => tocsPaths.Contains(item.DestinationFileName)).ToList();
                if (itemsToRemove.Any())
                {
                    _audioFilesDownloadManager.RemoveAllFromQueue(itemsToRemove);

                    // wait until downloadManager clears given items
                    bool hasPendingItemsInQueue = false;

                    // Rereads the queue and waits 100 ms between checks. OnNext is emitted only
                    // once no matching entry remains, so a subscriber knows the files have left
                    // the queue when it arrives.
                    do
                    {
                        var queue = _audioFilesDownloadManager.GetQueue().ToList();
                        hasPendingItemsInQueue = queue.Any(item => tocsPaths.Contains(item.DestinationFileName));

                        if (hasPendingItemsInQueue)
                        {
                            await Task.Delay(100);
                        }
                    } while (hasPendingItemsInQueue == true);
                }

                // When nothing matched, the result is emitted at once without any polling.
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }
    }
}
