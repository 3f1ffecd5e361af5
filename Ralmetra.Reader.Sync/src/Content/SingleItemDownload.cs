/*
 * Tracks the download of every content file of one document version and reports progress and the
 * end to a UI item. The constructor either starts content tasks at once, for content already
 * present with no update asked, or starts a background thread that updates the document through
 * SyncManager and then starts tasks for the chosen version. Events from each ContentDownloadTask
 * drive onDownloadStarted, onBytesDownloaded and onDownloadEnded, and currentTask with currTaskIdx
 * tracks the active task, from which State is derived. eventLock guards these fields and the UI
 * item. UI callbacks are made outside the lock, from copies taken inside it.
 */
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Native;
using Ralmetra.Core.Utils.Diag;
using System.Collections.Generic;
using System;
using System.Threading;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.IoC;
namespace Ralmetra.Reader.Sync.Content
{
    public class SingleItemDownload
    {

        #region dependants
        private readonly VersionInfo version;
        #endregion

        #region ctor
        /// <summary>
        /// With no content present, the update path is taken even when update is false. With
        /// content present, asking for an update that is not available throws
        /// InvalidOperationException.
        /// </summary>
        public SingleItemDownload(VersionInfo info, IUIDownloadableItem uiItem, bool update)
        {
            version = info;
            this.uiItem = uiItem;
            this.update = update;
            var content = info.GetContent();
            bool alreadyDownloaded = content.Count > 0;

            if (!update && alreadyDownloaded)
            {
                //no update
                lock (eventLock)
                    downloadContentForCurrentVersion(info);
            }
            else
            {
                if (!info.IsUpdateAvailable && alreadyDownloaded)
                    throw new InvalidOperationException("no update available");

                new Thread(getNewVersionAndContent) { IsBackground = true }.Start();
            }
        }

        private Exception updateException;

        private void getNewVersionAndContent()
        {
            lock (eventLock)
            {
                if (State != ContentDownloadState.ENQUEUED)
                    return; // w tym miejscu przerwano pobieranie (LazyDownloadWorkflow -> SyncManager.cancelDownload)
            }
            var currentVersionId = version.AvailableVersion;
            var alreadyDownloaded = version.GetContent().Count > 0;
            var doc = version.Document;
            updateException = null;
            // The handler is attached only around updateDocument, so a failure raised during that
            // call lands in updateException.
            SyncManager.Instance.OnFailure += OnUpdateFailure;
            SyncManager.Instance.updateDocument(doc);
            SyncManager.Instance.OnFailure -= OnUpdateFailure;
            // With content present, the version with the id that was available before the update
            // is looked up in the updated document; otherwise the latest version is taken.
            var newVersion = alreadyDownloaded ? doc[currentVersionId] : doc.LatestVersion;
            // This ends the download with an error and returns, so no content is started for
            // the fallback version below.
            if ((alreadyDownloaded && doc[currentVersionId] == null) ||
                (!alreadyDownloaded && updateException != null))
            {
                var reason = updateException != null ? updateException : new Exception(StringResources.update_not_found);
                onDownloadEnded(reason);
                return;
            }
            // Null here is only reachable with no content and no update error but no latest
            // version, since the other null case returned above.
            if (newVersion == null)
                newVersion = version; //failed to update, use present version
            IUIDownloadableItem uiCopy = null;
            lock (eventLock)
            {
                if (State != ContentDownloadState.ENQUEUED)
                    return; // w tym miejscu przerwano pobieranie (LazyDownloadWorkflow -> SyncManager.cancelDownload)

                // Tasks are started while eventLock is held, so a start event from another thread
                // waits until the tasks list is filled.
                downloadContentForCurrentVersion(newVersion);
                uiCopy = uiItem;
            }
            if (uiCopy != null)
                uiCopy.UpdateHint(newVersion);
        }

        private void OnUpdateFailure(Exception e)
        {
            updateException = e;
        }

        /// <summary>
        /// Sizes are summed first to give the CurrentProgress denominator, then one task is started
        /// per content item, in list order. tasks keeps that same order, which onDownloadStarted
        /// relies on when it picks tasks[currTaskIdx]. Empty content starts no task, so State stays
        /// ENQUEUED.
        /// </summary>
        private void downloadContentForCurrentVersion(VersionInfo version)
        {
            Log.Verbose(this, "downloadContentForCurrentVersion id={0}", version.Id);
            List<ContentInfo> content = version.GetContent();
            TotalSize = 0;
            foreach (ContentInfo item in content)
            {
                Log.Verbose(this, "downloadContentForCurrentVersion contentInfo ContentType={0} DownloadedSize={1} Filename={2} IsDownloaded={3} IsNotDownloaded={4} IsPartiallyDownloaded={5} Size={6}", item.ContentType, item.DownloadedSize, item.Filename, item.IsDownloaded, item.IsNotDownloaded, item.IsPartiallyDownloaded, item.Size);
                TotalSize += item.Size;
            }
            Log.Verbose(this, "downloadContentForCurrentVersion TotalSize={0}", TotalSize);
            foreach (ContentInfo item in content)
            {
                ContentDownloadTask contentDownloadTask = SyncManager.Instance.StartDownloadContent(item, onDownloadStarted);
                contentDownloadTask.OnBytesDownloaded += onBytesDownloaded;
                contentDownloadTask.OnCancelled += delegate
                {
                    onDownloadEnded(new Exception("cancelled"));
                };
                contentDownloadTask.OnSuccess += delegate
                {
                    onDownloadEnded(null);
                };
                contentDownloadTask.OnFailed += onDownloadEnded;
                tasks.Add(contentDownloadTask);
            }
        }
        #endregion

        public void updateUIItem(IUIDownloadableItem item)
        {
            lock (eventLock)
            {
                uiItem = item;
            }
        }

        #region cancel
        private bool update;
        /// <summary>
        /// Finished downloads are left alone. With update set, no tasks are cancelled here;
        /// otherwise every task is cancelled, from last to first.
        /// </summary>
        public void cancel()
        {
            lock (eventLock)
            {
                ContentDownloadState st = State;
                if (st == ContentDownloadState.CANCELLED || st == ContentDownloadState.FAILED || st == ContentDownloadState.SUCCEED)
                    return; //finished already, can't cancel

                if (!update)    // update nie oczekuje w ENQ, wiec nie potrzeba tu szukać tego update wiec kolejki.
                {
                    lock (tasks)
                    {
                        if (tasks.Count == 0)
                            return; //no tasks to cancel, lazy download stopped while getting newVersionAndContent

                        for (int i = tasks.Count - 1; i >= 0; i--)    //od końca - bo gdy dojedzie do CurrTask to tutaj nie będzie robil takze uiItem i File ne zostana usunięte.
                            tasks[i].Cancel();
                    }
                }
            }
        }
        #endregion

        #region ui item progress handling
        private IUIDownloadableItem uiItem;
        private object eventLock = new Object();

        /* poniższe dwie wariable, opisują aktywny stan procesu pobierania, wskazują aktywne 
         * zadanie pobierania contentu , oraz jego id w liście tasks */
        private List<ContentDownloadTask> tasks = new List<ContentDownloadTask>();
        private int currTaskIdx = 0;

        private void onBytesDownloaded(int count, bool cancelled)
        {
            IUIDownloadableItem uiItemCopy = null;
            ContentDownloadState stateCopy;
            lock (eventLock)
            {
                // Counts bytes across all tasks, so progress spans the whole version rather than
                // one file.
                TotalBytesDownloaded += count;
                Log.Verbose(this, "onBytesDownloaded TotalSize={0}", TotalBytesDownloaded);
                uiItemCopy = uiItem;
                stateCopy = State;
            }
            // The UI is not updated once the current task is cancelled.
            if (uiItemCopy != null && stateCopy != ContentDownloadState.CANCELLED)
                uiItemCopy.UpdateDownloadProgress(CurrentProgress, cancelled);
        }
        /// <summary>
        /// No current task reads as ENQUEUED, and a current task that is NEW or ENQUEUED reads as
        /// DOWNLOADING. SUCCEED is reported only when currTaskIdx has reached tasks.Count; for
        /// example, with 3 tasks, after the second success currTaskIdx is 2 and the state is still
        /// DOWNLOADING.
        /// </summary>
        public ContentDownloadState State
        {
            get
            {
                lock (eventLock)
                {
                    if (currentTask == null)//while update document
                        return ContentDownloadState.ENQUEUED;
                    switch (currentTask.State)
                    {
                        case ContentDownloadState.NEW:
                        case ContentDownloadState.ENQUEUED:
                            return ContentDownloadState.DOWNLOADING;
                        case ContentDownloadState.DOWNLOADING:
                        case ContentDownloadState.FAILED:
                        case ContentDownloadState.CANCELLED:
                            return currentTask.State;
                        case ContentDownloadState.SUCCEED:
                            lock (tasks)
                            {
                                if (currTaskIdx == tasks.Count)
                                    return ContentDownloadState.SUCCEED; //all content downloaded
                                //else another content downloading - do not indicate succeed, update still in progress
                                return ContentDownloadState.DOWNLOADING;
                            }
                        default:
                            throw new InvalidOperationException("unexpected task state: " + currentTask.State.ToString());
                    }
                }
            }
        }
        public int TotalSize { get; private set; }

        public int TotalBytesDownloaded
        {
            get;
            private set;
        }

        public int CurrentProgress
        {
            get
            {
                lock (eventLock)
                    return TotalSize > 0 ? (int)(100.0f * TotalBytesDownloaded / TotalSize) : 0;
            }
        }
        #endregion

        #region download events handling
        private void onDownloadStarted()
        {
            IUIDownloadableItem uiItemCopy = null;
            lock (eventLock)
            {
                // currTaskIdx points at the next task to start, so this assumes tasks start in
                // list order.
                currentTask = tasks[currTaskIdx];
                uiItemCopy = uiItem;
            }
            if (uiItemCopy != null)
                uiItemCopy.SetDownloadStarted();
        }

        private ContentDownloadTask currentTask = null;

        /// <summary>
        /// A cancelled or failed current task triggers cancel() and also cancels later tasks that
        /// are still pending. A success moves the index to the next task. The UI gets the current
        /// task's state, or FAILED when no task started, as on the update-failure path.
        /// stopDownload is called on every end, including each successful task.
        /// </summary>
        private void onDownloadEnded(Exception e)
        {
            IUIDownloadableItem uiItemCopy = null;
            ContentDownloadTask task = null;
            lock (eventLock)
            {
                if (currentTask != null)
                {
                    switch (currentTask.State)
                    {
                        case ContentDownloadState.CANCELLED:
                        case ContentDownloadState.FAILED:
                            cancel();
                            lock (tasks)
                                for (int i = tasks.Count - 1; i > currTaskIdx; i--)
                                    if (tasks[i].State == ContentDownloadState.NEW || tasks[i].State == ContentDownloadState.ENQUEUED || tasks[i].State == ContentDownloadState.DOWNLOADING)
                                        tasks[i].Cancel();
                            break;
                        case ContentDownloadState.SUCCEED:
                            currTaskIdx++;
                            break;
                    }
                }
                uiItemCopy = uiItem;
                task = currentTask;
            }
            if (uiItemCopy != null)
                uiItemCopy.SetDownloadEnded(version, task != null ? task.State : ContentDownloadState.FAILED, e);
            LazyDownloadWorkflow.stopDownload(version);
        }
        #endregion
    }
}
