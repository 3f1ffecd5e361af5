/*
 * Checks whether automatic synchronization may run and turns local reading changes into
 * AutoSyncTask objects for one shared SyncQueue. Each public sync method first checks
 * IsAutoSyncEnabled and its own filters. It then raises its Started event, builds a payload
 * through SyncItemsWrapper and queues a task. That task's completion callback raises the matching
 * Completed event with the exception, or null when there were no problems. Book data can produce
 * two tasks (metadata and reading position) that share one completion counter, and these can also
 * run directly instead of through the queue.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Reader.Native;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Sync.CustomSync.Auto
{
    public static class AutoSyncHandler
    {
        /// <summary>
        /// The single queue that every enqueued task goes to; TryRefreshAll reads its IsRunning
        /// state, and waitForAutoSyncFinish delegates to it.
        /// </summary>
        private static readonly SyncQueue queue = new SyncQueue();

        /// <summary>
        /// Spowoduje automatyczne rozesłanie    żądań synchronizacji
        /// </summary>
        public static event Action OnFullAutoSyncStarted;
        /// <summary>
        /// Parament zawiera wyjątek rzucony w fazie synchronizacji
        /// Null jeżeli nie wystąpiły problemy
        /// </summary>
        public static event Action<Exception> OnFullAutoSyncCompleted;
		/// <summary>
		/// Wywoływane jeżeli danę aplikacja wysyła zażądanie odświeżenia
		/// </summary>
		public static void TryRefreshAll ()
		{
			// While the queue reports it is running, the request is dropped, so a refresh during a
			// sync does not queue another full sync.
			if(queue.IsRunning) return;
			refreshAll ();
		}
        /// <summary>
        /// Returns true only when every precondition passes and one SyncAll task was queued; on any
        /// false return nothing was queued and no event was raised.
        /// </summary>
        public static bool refreshAll()
        {
            if (!IsAutoSyncEnabled)
                return false;
            // A null LastSync blocks auto sync, and this check also guards the LastSync.Value read
            // below.
            if (Config.Instance.LastSync == null)
                return false;
            ISyncDates meta = DocDb.Instance.SynchronizationDates;
            if (meta.FullSyncRequested != null)
            {
                // Example: a full sync requested at tick 500 after a last sync at tick 400 is
                // still pending, so auto sync stands aside; a request at tick 300 does not block
                // it.
                if (meta.FullSyncRequested.Value.Ticks > Config.Instance.LastSync.Value.Ticks)
                    return false; // nie wykonywaj autosyncu, jeżeli zażądano pełnej synchronizacji
            }
            var settings = Config.Instance.SyncSettings;
            // Each enabled category (shelves, document metadata, and notes when notepad
            // auto-update is on) needs a recorded sync date; a null date for any enabled one
            // blocks auto sync.
            if (meta.LastShelvesSync == null && settings.SyncShelves)
                return false;
            if (meta.LastSyncDocumentsMeta == null && settings.SyncDocumentsMeta)
                return false;
            if (meta.LastSyncNotes == null && VersionInfo.Notepad.Document.AutoUpdate)
                return false;

            if (!Config.Instance.IsActivated)
                return false;

            // The Started event fires before the task is queued, so subscribers are notified
            // before the work runs.
            if (OnFullAutoSyncStarted != null) OnFullAutoSyncStarted();
            queueSyncTask(new AutoSyncTask()
            {
                SyncAll = true,
                TaskCompletedCallback = (e) =>
                {
                    if (OnFullAutoSyncCompleted != null)
                        OnFullAutoSyncCompleted(e);
                }
            });

            
            return true;
        }


        /// <summary>
        /// Parament zawiera wyjątek rzucony w fazie synchronizacji
        /// Null jeżeli nie wystąpiły problemy
        /// </summary>
        public static event Action<Exception> OnBookDataSyncCompleted;
        /// <summary>
        /// Przekazuje wersję dokumentu, który jest synchronizowany
        /// </summary>
        public static event Action<VersionInfo> OnBookDataSyncStarted;
        /// <summary>
        /// Logs the request, then filters by IsAutoSyncEnabled and ignoreVersion with the
        /// access-count check; OnBookDataSyncStarted fires only when both filters pass, before
        /// syncBook builds the tasks.
        /// </summary>
        public static void syncBookData(VersionInfo version,
            bool syncMeta = true,
            bool syncLastPos = true,
            bool syncTimeStats = true,
            bool isAsync = true)
        {
            Ralmetra.Core.Utils.Diag.Log.Warning("AutoSync", "sync book {0}[id={1}, ver={2}], enabled={3}", 
				version.DocumentName, version.DocumentId, version.Version, IsAutoSyncEnabled);
            if (!IsAutoSyncEnabled)
                return;
            if (ignoreVersion(version))
                return;

            if (OnBookDataSyncStarted != null)
                OnBookDataSyncStarted(version);
            
            syncBook(version, syncMeta, syncLastPos, syncTimeStats, isAsync);
        }

        public static event Action<VersionInfo> OnBookRatingSyncStarted;
        public static event Action<Exception, VersionInfo> OnBookRatingSyncCompleted;
        /// <summary>
        /// Uses ignoreVersion without the access-count check, so a never-opened book can still sync
        /// its rating, but sample versions are skipped.
        /// </summary>
        public static void syncBookRating(VersionInfo version)
        {
            if (!IsAutoSyncEnabled)
                return;
            if (ignoreVersion(version, checkAccessCount: false))
                return;
            if (version.IsSample)
                return;

            if (OnBookRatingSyncStarted != null)
                OnBookRatingSyncStarted(version);

            syncRating(version);
        }

        public static event Action<IQuote> OnQuoteSyncStarted;
        public static event Action<Exception, IQuote> OnQuoteSyncCompleted;
        /// <summary>
        /// Only edited quotes are queued, and only while notepad auto-update is enabled; a removed
        /// quote is still sent, as a task with IsRemoved set.
        /// </summary>
        public static void syncQuote(IQuote quote)
        {
            if (!IsAutoSyncEnabled)
                return;
            if (ignoreItem(quote))
                return;
            
            QuoteSyncItem item = SyncItemsWrapper.wrap(quote);

            if (OnQuoteSyncStarted != null)
                OnQuoteSyncStarted(quote);
            queueSyncTask(new AutoSyncTask()
            {
                Item = item,
                Type = CustomSyncType.QuoteSync,
                DocItemId = quote.UniqueId,
                IsRemoved = quote.IsRemoved,
                TaskCompletedCallback = (e) =>
                {
                    if (OnQuoteSyncCompleted != null)
                        OnQuoteSyncCompleted(e, quote);
                }
            });
        }

        public static event Action<IBookmark> OnBookmarkSyncStarted;
        public static event Action<Exception, IBookmark> OnBookmarkSyncCompleted;
        public static void syncBookmark(IBookmark bookmark)
        {
            if (!IsAutoSyncEnabled)
                return;
            if (ignoreItem(bookmark))
                return;

            BookmarkSyncItem item = SyncItemsWrapper.wrap(bookmark);

            if (OnBookmarkSyncStarted != null)
                OnBookmarkSyncStarted(bookmark);
            queueSyncTask(new AutoSyncTask()
                {
                    Item = item,
                    Type = CustomSyncType.BookmarkSync,
                    DocItemId = bookmark.UniqueId,
                    IsRemoved = bookmark.IsRemoved,
                    TaskCompletedCallback = (e) =>
                        {
                            if (OnBookmarkSyncCompleted != null)
                                OnBookmarkSyncCompleted(e, bookmark);
                        }
                });
        }

        public static event Action<INote> OnNoteSyncStarted;
        public static event Action<Exception, INote> OnNoteSyncCompleted;
        public static void syncNote(INote note)
        {
            if (!IsAutoSyncEnabled)
                return;
            // Applies the same edited and auto-update test that ignoreItem uses for quotes and
            // bookmarks.
            if (!note.IsEdited || !VersionInfo.Notepad.Document.AutoUpdate)
                return;

            NoteSyncItem item = SyncItemsWrapper.wrap(note);

            if (OnNoteSyncStarted != null)
                OnNoteSyncStarted(note);
            queueSyncTask(new AutoSyncTask()
                {
                    Item = item,
                    Type = CustomSyncType.NoteSync,
                    DocItemId = note.UniqueId,
                    IsRemoved = note.IsRemoved,
                    TaskCompletedCallback = (e) =>
                        {
                            if (OnNoteSyncCompleted != null)
                                OnNoteSyncCompleted(e, note);
                        }
                });
        }

        private static void syncRating(VersionInfo version)
        {
            // UserRatingEdited must hold a value here, because reading Value of a null nullable
            // throws InvalidOperationException.
            var item = new SimpleBookSync(version.DocumentId, version.Version, CustomSyncType.RatingSync)
            {
                Value = version.UserRating,
                ModificationTimestamp = version.UserRatingEdited.Value
            };

            queueSyncTask(new AutoSyncTask()
            {
                Item = item,
                Type = CustomSyncType.RatingSync,
                VerId = version.Id,
                TaskCompletedCallback = (e) =>
                {
                    if (OnBookRatingSyncCompleted != null)
                        OnBookRatingSyncCompleted(e, version);
                }
            });
        }

        private static void syncBook(VersionInfo version, bool syncMeta = true, bool syncLastPos = true,
            bool syncTimeStats = true, bool isAsync = true)
        {
            List<AutoSyncTask> taskList = new List<AutoSyncTask>();

            // The meta payload is built even when syncMeta is false, because the position item
            // copies its ModificationTimestamp.
            BookSync item = SyncItemsWrapper.wrap(version, version.LastMetaSync);


            if (syncMeta)
            {
                Ralmetra.Core.Utils.Diag.Log.Warning("AutoSync", "sync book data, last access={0}, pos={1}", version.LastAccess, version.LastAccessPosition);
                var metaTask = new AutoSyncTask()
                {
                    Item = item,
                    Type = CustomSyncType.BookMetaSync,
                    VerId = version.Id
                };
                taskList.Add(metaTask);
            }

            if (syncLastPos)
            {
                // The position request takes the meta item's timestamp, so both requests for this
                // book carry the same modification time.
                var posItem = new SimpleBookSync(version.DocumentId, version.Version, CustomSyncType.LastTextPositionSync)
                {
                    Value = version.LastAccessPosition,
                    ModificationTimestamp = item.ModificationTimestamp
                };
                Log.Warning("AutoSync", "position sync request has timestamp={0}",posItem.ModificationTimestamp );
                var posTask = new AutoSyncTask()
                {
                    Item = posItem,
                    Type = CustomSyncType.LastTextPositionSync,
                    VerId = version.Id
                };
                taskList.Add(posTask);
            }

            int totalTasks = taskList.Count;
            int completedTasks = 0;
            // The shared handler raises OnBookDataSyncCompleted at most once. With two tasks, two
            // successes move the counter 0 to 1 to 2 and it fires with null. If the first task
            // fails, it fires with that exception and sets the counter to -1, so the second
            // callback returns early. With no tasks, nothing fires.
            Action<Exception> taskCompletedHandler = (e) =>
                {
                    if (completedTasks == -1) return;
                    if (e != null)
                    {
                        if (OnBookDataSyncCompleted != null)
                            OnBookDataSyncCompleted(e);
                        completedTasks = -1;
                        return;
                    }
                    if (++completedTasks == totalTasks && OnBookDataSyncCompleted != null)
                        OnBookDataSyncCompleted(null);
                };
            foreach (AutoSyncTask task in taskList)
            {
                task.TaskCompletedCallback = taskCompletedHandler;
                // With isAsync the task is queued; otherwise SyncQueue.RunTask is called directly,
                // starting with a null connection and isOwner false, both passed by reference.
                if (isAsync)
                    queueSyncTask(task);
                else
                {
                    ICoreConnection connection = null;
                    bool isOwner = false;
                    SyncQueue.RunTask(task, ref connection, ref isOwner, () => true);
                }
            }
        }

        private static bool ignoreVersion(VersionInfo version, bool checkAccessCount = true)
        {
            // Excludes manual, catalogue-shortcut, ordered, platform-extension and local-only
            // versions, and every version while document-metadata sync is off; with
            // checkAccessCount, a version whose TotalAccessCount is 0 is also excluded.
            return version.IsManual
                   || version.IsCatalogueShortcut || version.IsOrderedItem
                   || version.IsPlatformExtension
                   || version.Document.IsLocalOnly
                   || !Config.Instance.SyncSettings.SyncDocumentsMeta
                   || (checkAccessCount && version.TotalAccessCount == 0); // samouczki i odwiedzone sample
        }

        private static bool ignoreItem(IDocumentLinkedItem item)
        {
            return !item.IsEdited
                || !VersionInfo.Notepad.Document.AutoUpdate;
        }
       

        /// <summary>
        /// True only when the app is activated, the native library supports auto sync and the
        /// SyncAuto setting is on; every public sync method checks this first.
        /// </summary>
        public static bool IsAutoSyncEnabled
        {
            get { return Config.Instance.IsActivated 
                && Platform.Instance.NativeLib.SupportsAutoSync
                && Config.Instance.SyncSettings.SyncAuto;}
        }

        private static void queueSyncTask(AutoSyncTask task)
        {
            queue.enqueue(task);
        }

        public static void waitForAutoSyncFinish()
        {
            queue.waitForFinish();
        }

        /// <summary>
        /// Queues a shelves task that has no payload item, after the enabled, LastSync,
        /// shelves-setting and activation checks.
        /// </summary>
        public static void SyncShelfs()
        {
            if (!IsAutoSyncEnabled)
                return;
            if (!Config.Instance.LastSync.HasValue)
                return;
            if (!Config.Instance.SyncSettings.SyncShelves)
                return;
            if (!Config.Instance.IsActivated)
                return;
            queueSyncTask(new AutoSyncTask()
            {
                Type = CustomSyncType.ShelvesSync
            });
        }
    }

    /// <summary>
    /// Holds one queued request; which fields are set depends on Type: SyncAll for full sync, VerId
    /// for book-level tasks, and DocItemId with IsRemoved for notes, quotes and bookmarks.
    /// </summary>
    internal class AutoSyncTask
    {
        internal bool SyncAll { get; set; }
        internal AbstractSyncItem Item { get; set; }
        internal CustomSyncType Type { get; set; }
        internal long VerId { get; set; }
        internal String DocItemId { get; set; }
        internal bool IsRemoved { get; set; }
        internal Action<Exception> TaskCompletedCallback { get; set; }
    }
}
