/*
 * Runs the reader's server synchronization through one shared instance. Each entry point opens a
 * core connection, logs in, does its work (full or documents-only sync, one document, a catalogue
 * item, a content file, shelves and custom data, audio data) and then tears down through
 * DoFinally, which logs out, disposes the connection and clears per-sync fields. Steps report
 * through FireEvent, which stores the new SyncState under stateLock, maps it to a 0–100 progress
 * value, notifies download listeners and raises OnStateChanged. After a cancel request it throws
 * UserCancelledException for most states, which unwinds the running work. synLock keeps syncs from
 * overlapping, and confirmedDownloads, removedLocalBooks and customSynchronizer carry results from
 * the login and download steps to the logout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Sync.Content;
using Ralmetra.Reader.Sync.CustomSync;
using Ralmetra.Reader.Sync.CustomSync.Auto;
using Ralmetra.Reader.Sync.Events;
using Ralmetra.Reader.Sync.Exceptions;
using System.Diagnostics;
using System.Threading;
using System.Text;
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.ControlFlow.Events.Internal;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Reader.Sync
{
	/// <summary>
	/// Besides syncing, it consumes DocumentClosedEvent to start an automatic data sync for a book
	/// that has just been closed.
	/// </summary>
	public class SyncManager : EventProvider, IEventConsumer<DocumentClosedEvent>
    {
		/// <summary>
		/// These counters are used only by updateProgress. docToUpdateCount is the item total
		/// announced by PrepareItemsDoneload, currentItemIdx counts the DoneloadItem events since
		/// then, and currentProgress is the last percentage computed.
		/// </summary>
		private int docToUpdateCount;
		private int currentItemIdx;
		private int currentProgress;

        private readonly UnlimitedManager unlimitedMgr;
		/// <summary>
		/// Static lock that guards the lazy creation of the single instance.
		/// </summary>
		private static readonly object initLock = new object();

        private static SyncManager instance;

        /// <summary>
        /// Creates the instance on first use while holding initLock, so two threads that ask at the
        /// same time get the same object. The constructor is private, so this property is the only
        /// way to obtain one.
        /// </summary>
        public static SyncManager Instance
        {
            get
            {
                lock (initLock)
                {
                    if (instance == null)
                    {
                        instance = new SyncManager();
                    }
                    return instance;
                }
            }
        }

        private string Tag
        {
            get
            {
                return GetType().ToString();
            }
        }


        /// <summary>
        /// Holds the last state passed to FireEvent. It is written under stateLock and is volatile,
        /// so reads made outside the lock (NoWifi, and the cancel flag handed to each new
        /// downloader) see the latest value.
        /// </summary>
        private volatile SyncState state;

		/// <summary>
		/// Created by the first StartDownloadContent call and kept for the life of the instance.
		/// All access to it goes through contentDownloadLock.
		/// </summary>
		private ContentDownloadQueue queue = null;

        /// <summary>
        /// getItemFromCatalogue compares this text, case-insensitively, against the end of a sample
        /// download's exception message.
        /// </summary>
        private const string ERR_MSG_EXPIRED_REQUEST = "(403) forbidden.";


        public event ExceptionHandler OnFailure;

        public event StateChangeHandler OnStateChanged;

        public event Action<SynchrobookEmergeEventArgs> OnSynchrobookEmerged;

        internal event SyncAbortHandler OnSyncCancelled;

        /// <summary>
        /// Holds the publications fetched in the current sync. disconnect sends them with
        /// LogoutConfirmed, and DoFinally clears them; null or empty means a plain Logout.
        /// </summary>
        private List<PublicationId> confirmedDownloads = null;


        public event Action OnFinallyEnded;

		public event AudioUpdatProgressChangedHandler OnAudioUpdateProgressChanged;

        public event Action OnDoingUpdateFinished;

        /// <summary>
        /// A new instance is set at each login and the field is cleared in DoFinally, so it exists
        /// only between a login and teardown. Callers use ?. or a login-guarded path for that
        /// reason.
        /// </summary>
        private CustomSync.CustomSynchronizer customSynchronizer;


		public event Action<UnlimitedStateUpdateEventArgs> OnReceivedUnlimitedUpdate;
        /// <summary>
        /// Passes a server response to UnlimitedManager and raises OnReceivedUnlimitedUpdate with
        /// what it returns. Nothing is raised when the response is null or when the manager returns
        /// null.
        /// </summary>
        public void ProcessUnlimitedUpdate(AbstractUnlimitedResponse resp)
        {
            Stopwatch w = Stopwatch.StartNew();
            try
            {
                if (resp == null) return;
                UnlimitedStateUpdateEventArgs evt = unlimitedMgr.Process(resp);
                if (evt == null) return;
                FireUnlimitedUpdate(evt);

            }
            finally
            {
                w.Stop();
            }
        }

        public void ResetUnlimitedState()
        {
            // Builds a synthetic response with state None and the widest possible timestamps, and
            // raises it straight to listeners without calling UnlimitedManager.Process.
            var reset = new ActivationUnlimitedResponse
            {
                State = UnlimitedState.None,
                ServerTimestampUtc = DateTime.MinValue,
                StateExpiresUtc = DateTime.MaxValue
            };
            FireUnlimitedUpdate(new UnlimitedStateUpdateEventArgs(reset));
        }

        private void FireUnlimitedUpdate(UnlimitedStateUpdateEventArgs args)
        {
            // The delegate is copied to a local so that a handler unsubscribing on another thread
            // between the null check and the call cannot leave a null to invoke.
            var evt = OnReceivedUnlimitedUpdate;

            if (evt != null)
            {
                evt(args);
            }

        }

        /// <summary>
        /// Performs only a login round-trip under synLock; doLogin then feeds the returned
        /// unlimited state to the manager. Failures are raised as Failed and rethrown, and teardown
        /// runs either way.
        /// </summary>
        public void RefreshUnlimited()
        {

            // An installation that is not activated skips the whole refresh without connecting.
            if (!Config.Instance.IsActivated)
            {
                return;
            }

            lock (synLock)
            {

                ICoreConnection conn = null;

                try
                {
                    // connect raises Started and Connected before the login begins.
                    conn = connect();
                    FireEvent(SyncState.StartLogin);
                    doLogin(conn);
                    FireEvent(SyncState.Finally);
                }
                catch (Exception ex)
                {
                    FireEvent(SyncState.Failed, ex);
                    throw;
                }
                finally
                {
                    DoFinally(conn);
                    FireEvent(SyncState.Finally);
                }
            }
        }

        #region LastLaunchArgs

	    /// <summary>
	    /// Starts as an empty array, so the getter never returns null.
	    /// </summary>
	    private string[] lastArgs = new string[0];
        public string[] LastLaunchArgs
        {
            get { return lastArgs; }
            // Keeps trimmed, non-blank arguments, minus the switches "-cv", "-url" and
            // "-browser-id" and the value after each. Example: {" -url ", "x", "doc", ""} gives
            // {"doc"}. Blank entries are dropped before the skip check, so in {"-cv", " ", "v"} it
            // is "v" that gets skipped.
            set
            {
				if (value == null)
				{
					lastArgs = new string[0];
					return;
				}

                List<string> filtered = new List<string>();
                bool skipNext = false;

                foreach (string s in value)
                {
                    string st = s.Trim();

                    if (string.IsNullOrEmpty(st))
                    {
                        continue;
                    }

                    if (st == "-cv" || st == "-url" || st=="-browser-id")
                    {
                        // commands with parameter, skip this and next items
                        skipNext = true;
                        continue;
                    }

                    if (skipNext)
                    {
                        skipNext = false;
                        continue;
                    }

                    filtered.Add(st);
                }

                lastArgs = filtered.ToArray();
            } 
        }
        #endregion


        /// <summary>
        /// Percentage points credited per downloaded item, recomputed on PrepareItemsDoneload.
        /// </summary>
        private double progressByItem = 1d;

        /// <summary>
        /// Keeps whole syncs and other connection work (RefreshUnlimited, ImportRemotePosition,
        /// UpdateAudioVersions) from overlapping. C# locks are reentrant, so
        /// updateDocumentsConnected can take it again inside doUpdate.
        /// </summary>
        private object synLock = new object();
        /// <summary>
        /// Holds the notifiers handed out by CreateFileDownloadEventProvider. FireEvent forwards
        /// document and file download events to each of them, and the list object itself serves as
        /// their lock.
        /// </summary>
        private List<DocumentDownloadNotification> progressListeners
            = new List<DocumentDownloadNotification>();


        /// <summary>
        /// Holds the ids of revoked books handled by RemoveLocalBooks during login. They are
        /// reported at LogoutConfirmed and cleared in DoFinally.
        /// </summary>
        private List<long> removedLocalBooks = null; 

        // login
        private readonly object contentDownloadLock = new object();
        /// <summary>
        /// Serializes doLogin. Some callers (DownloadAudio, DownloadAudioMapping,
        /// UpdateAudioVersion) log in without holding synLock.
        /// </summary>
        private readonly object _doLoginLock = new object();
        /// <summary>
        /// Guards state changes in FireEvent and is the monitor WaitForSyncEnd sleeps on; Finally,
        /// Aborted and Failed pulse it.
        /// </summary>
        private readonly object stateLock = new object();
        private SyncManager()
            : base()
        {
            unlimitedMgr = new UnlimitedManager();
        }

        /// <summary>
        /// Records NoWifi as the current state. The next doUpdate reads it in initSync and stops
        /// before connecting.
        /// </summary>
        public void setNoWifiFlag()
        {
            FireEvent(SyncState.NoWifi);
        }

        internal bool NoWifi
        {
            get
            {
                return state == SyncState.NoWifi;
            }
        }

        /// <summary>
        /// True for every state except the idle and terminal ones listed. Started counts as not in
        /// progress, so a state of Started alone does not make doUpdate or cancel treat a sync as
        /// running.
        /// </summary>
        public bool IsInProgress
        {
            get
            {
                lock (stateLock)
                {
                    // no progresss when stopped or nowifi
                    return state != SyncState.NOT_STARTED && state != SyncState.Aborted && state != SyncState.Failed
                        && state != SyncState.Started && state != SyncState.Finally
                        && state != SyncState.NoWifi;
                }
            }
        }

        /// <summary>
        /// Set from the start of doUpdate's locked section until its finally block, whatever the
        /// sync state is.
        /// </summary>
        public bool IsDoingUpdate { get; protected set; }

        /// <summary>
        /// A null content throws at once. Otherwise the download runs as a SINGLE_CONTENT sync,
        /// which is skipped entirely if a non-shelf sync is already in progress.
        /// </summary>
        public void DownloadContent(ContentInfo content)
        {
            if (content == null)
            {
                throw new ArgumentNullException();
            }

            doUpdate(SyncSubject.SINGLE_CONTENT, null, null, content);
        }

        /// <summary>
        /// The notifier stays in progressListeners, and keeps receiving events, until it is passed
        /// to RemoveEventProvider.
        /// </summary>
        public IDownloadProgressEventProvider CreateFileDownloadEventProvider()
        {
            DocumentDownloadNotification downloadNotify = new DocumentDownloadNotification();
            lock (progressListeners)
            {
                progressListeners.Add(downloadNotify);
                return downloadNotify;
            }
        }

        public void RemoveEventProvider(IDownloadProgressEventProvider p)
        {
            lock (progressListeners)
            {
                // The cast means only objects made by CreateFileDownloadEventProvider can be
                // removed. Any other IDownloadProgressEventProvider throws InvalidCastException.
                progressListeners.Remove((DocumentDownloadNotification)p);
            }
        }

        /// <summary>
        /// Synchronizes whole document collection - documents are added or updated according to 
        /// downloaded metadata
        /// This method will *NOT* perform synchronization if there is ongoing sync already
        /// </summary>
        public void updateAll()
        {
            Stopwatch w = Stopwatch.StartNew();
            // ALL means login, full document sync, custom sync when enabled, and a LastSync stamp
            // if nothing threw.
            doUpdate(SyncSubject.ALL, null);
            w.Stop(); 
        }

        /// <summary>
        /// Synchronizes document collection - documents are added or updated according to 
        /// downloaded metadata
        /// This method will *NOT* perform synchronization if there is ongoing sync already
        /// </summary>
        public void updateDocuments()
        {
            Stopwatch w = Stopwatch.StartNew();
            doUpdate(SyncSubject.ALL_DOCUMENTS, null);
            w.Stop();
        }

        /// <summary>
        /// Synchronizes shelves - uses authentication of data synchronization. Logout is performed without 
        /// data confirmation like in case of full update
        /// </summary>
        public void UpdateShelves()
        {
            Stopwatch w = Stopwatch.StartNew();
            // SHELFS is the one subject doUpdate runs while another sync is in progress; it waits
            // on synLock instead of returning.
            doUpdate(SyncSubject.SHELFS, null);
            w.Stop();
        }

        /// <summary>
        /// Synchronizes specified document. Whole document with all it's dependencies is synchronized
        /// This method will *NOT* perform synchronization if there is ongoing sync already.
        /// </summary>
        /// <param name="di">Document to update</param>
        public void updateDocument(DocumentInfo di)
        {
            Stopwatch w = Stopwatch.StartNew();
            doUpdate(SyncSubject.ONE_DOCUMENT, di);
            w.Stop();
        }

        /// <summary>
        /// Obtains item from catalogue and stores it into device as new document
        /// </summary>
        /// <param name="item">Item specification including type, id and version</param>
        /// <param name="isSample">If item is not sample it will be added to biblioteca</param>
        public void downloadFromCatalogue(DetailedItemNewResponse item, bool isSample, long fullId,long fullVer)
        {
            // The wrapper carries the full document id and version. Unlike the other subjects, a
            // CATALOGUE_ITEM failure is rethrown to the caller after being reported.
            CatalogueDownloadWrapper i = new CatalogueDownloadWrapper(item, isSample);
            i.FullDocId = fullId;
            i.FullVersion = fullVer;
            doUpdate(SyncSubject.CATALOGUE_ITEM, null, i, null);
        }

        /// <summary>
        /// Fetches one catalogue item by id outside doUpdate and synLock, with version 1 and a
        /// fixed title. A found publication becomes confirmedDownloads so the logout confirms it.
        /// Cancellation ends as Aborted; other errors are reported and rethrown.
        /// </summary>
        internal void DownloadAudio(long audioId)
        {
            Stopwatch w = Stopwatch.StartNew();
			ICoreConnection conn = null;

            try
            {
                conn = connect();
                login(conn);

				// The downloader receives whether a cancel had already been requested when it was
				// created.
				DocumentDownloader dd = new DocumentDownloader(conn, this, this.state == SyncState.SyncCancelInProgress);
				CatalogueDownloadWrapper i = new CatalogueDownloadWrapper() { Id = audioId, BookVersion = 1, Title = "Audiobook" };
                PublicationId pId = dd.GetCatalogueItem(i, null, false);
                if (pId != null)
                {
                    this.confirmedDownloads = new List<PublicationId>() { pId };
                }

                FireEvent(SyncState.Finally);
            }
            catch (UserCancelledException cnx)
            {
                FireEvent(SyncState.Aborted, cnx.Message);
            }
            catch (Exception e)
            {
                ExceptionCaught(e, conn);
                throw;
            }
            finally
            {
                DoFinally(conn);
                w.Stop();
            }
        }


        /// <summary>
        /// Imports the server's reading data of one version (its position, rating and read
        /// state) over a connection of its own, as a downloaded catalogue item's are, and gives
        /// the position the version then has; null when it has none. Errors are reported as a
        /// sync's are and rethrown.
        /// </summary>
        public long? ImportRemotePosition(VersionInfo version)
        {
            // synLock keeps this from running alongside a sync. It uses its own CustomSynchronizer
            // with the cancel flag false, not the customSynchronizer field that login sets.
            lock (synLock)
            {
                ICoreConnection conn = null;

                try
                {
                    conn = connect();
                    login(conn);
                    new CustomSynchronizer(this, false).importOnly(conn, version);
                    FireEvent(SyncState.Finally);
                    // The version is reloaded by id after the import so the position read is the
                    // stored one; ?. yields null when the version can no longer be loaded.
                    return VersionInfo.getById(version.Id)?.LastAccessPosition;
                }
                catch (Exception e)
                {
                    ExceptionCaught(e, conn);
                    throw;
                }
                finally
                {
                    DoFinally(conn);
                }
            }
        }

        /// <summary>
        /// Cancels ongoing synchronization and returns immediatelly
        /// </summary>
        /// <returns>True if within sync. False if no sync was in progress.</returns>
        public bool cancel()
        {
            // Only marks the state. Running work stops when its next FireEvent for a non-exempt
            // state throws UserCancelledException, which doUpdate turns into Aborted.
            if (!IsInProgress)
            {
                return false;
            }

            // OnSyncCancelled is raised before the state changes to SyncCancelInProgress.
            if (OnSyncCancelled != null)
            {
                OnSyncCancelled();
            }

            FireEvent(SyncState.SyncCancelInProgress);
            return true;
        }


        public void FinallyEnded()
        {
            if (OnFinallyEnded != null)
            {
                // Exceptions from handlers are discarded so that DoFinally's teardown completes.
                try { OnFinallyEnded(); } catch { }
            }
        }

        /// <summary>
        /// True when any of the three sync settings is on or the notepad document auto-updates. The
        /// answer also sets the item progress budget in updateProgress: 65 points when true, 75
        /// when false.
        /// </summary>
        public bool IsCustomSyncEnabled
        {
            get
            {
                if (Config.Instance.SyncSettings.SyncDocumentsMeta)
                {
                    return true;
                }

                if (Config.Instance.SyncSettings.SyncTimeData)
                {
                    return true;
                }
                
                if (Config.Instance.SyncSettings.SyncShelves)
                {
                    return true;
                }
                
                if (VersionInfo.Notepad.Document.AutoUpdate)
                {
                    return true;
                }

                return false;
            }
        }

		#region Content downloading

        public event Action<Exception> OnContentDownloadQueueError;

        /// <summary>
        /// Enqueues download of single document content and returns new instance of ContentDownloadTask
        /// associated with the downloading process
        /// </summary>
        /// <param name="content">Content to be downloaded</param>
        /// <param name="onDownloadStarted">Delegate to invoke immediately after downloading is started</param>
        public ContentDownloadTask StartDownloadContent(Db.Documents.ContentInfo content, Action onDownloadStarted)
        {
            // The lock makes concurrent first calls create exactly one queue.
            lock (contentDownloadLock)
            {
                if (queue == null)
                {
                    queue = new ContentDownloadQueue(this);

                    // Login failures inside the queue surface through OnContentDownloadQueueError.
                    // The handler is attached once, when the queue is created.
                    queue.OnLoginFailed += (Exception e) =>
                    {
                        if (OnContentDownloadQueueError != null)
                        {
                            OnContentDownloadQueueError(e);
                        }
                    };
                }

                return queue.enqueueDownload(content, onDownloadStarted);
            }
        }

		public void CancelAllContentDownloads()
		{
            lock (contentDownloadLock)
            {
				// Does nothing when no content download has ever been started.
				if (queue == null)
				{
					return;
				}

				queue.cancelAll();
			}
		}

        public void RestartAllDownloads()
        {
            lock (contentDownloadLock)
            {

                // Does nothing when no content download has ever been started.
                if(queue == null)
                {
                    return;
                }

                queue.restartQueue();
            }
        }
        #endregion
        #region update helper methods
        private void doUpdate(SyncSubject subject, DocumentInfo di)
        {
            doUpdate(subject, di, null, null);
        }

        private void doUpdate(SyncSubject subject,  DocumentInfo di, CatalogueDownloadWrapper catalogueItem, ContentInfo content)
        {
            // This check runs before synLock is taken, so a second non-shelf request made while a
            // sync runs returns immediately instead of waiting. SHELFS requests go on and block on
            // synLock.
            if (this.IsInProgress && subject != SyncSubject.SHELFS)
            {
                return;
            }

            lock (synLock)
            {

                ICoreConnection conn = null;

                try
                {
                    // Set inside try so that every exit, including the no-wifi return, clears it
                    // and raises OnDoingUpdateFinished in finally.
                    IsDoingUpdate = true;

                    // On a false result, finally still runs with a null connection, so disconnect
                    // does nothing and only the fields are reset.
                    if (!this.initSync())
                    {
                        return;
                    }
                

                // The cache updater is finished both before the subject's work and again after it
                // succeeds.
                DocumentCache.FinishUpdater(true);

				conn = connect();

                switch (subject)
                {
                    case SyncSubject.ALL:
                        this.doUpdateAll(conn);
                        if (IsCustomSyncEnabled)
                        {
                            this.doUpdateCustom(conn, false);
                        }
                        // LastSync is stamped only for ALL and ALL_DOCUMENTS, and only when the
                        // work did not throw.
                        Config.Instance.LastSync = DateTime.Now;
                        break;
                    case SyncSubject.ALL_DOCUMENTS:
                        this.doUpdateDocs(conn);
                        if (IsCustomSyncEnabled)
                        {
                            this.doUpdateCustom(conn, false);
                        }
                        Config.Instance.LastSync = DateTime.Now;
                        break;
                    case SyncSubject.ONE_DOCUMENT:
                        this.doUpdateDocument(conn, di);
                        break;
                    case SyncSubject.CATALOGUE_ITEM:
                        this.getItemFromCatalogue(conn, catalogueItem);
                        break;
                    case SyncSubject.SINGLE_CONTENT:
                        this.downloadContentFile(conn, content);
                        break;
                    case SyncSubject.SHELFS:
                        // SHELFS logs in without a document sync and then runs custom sync in
                        // shelf-only mode.
                        this.login(conn);
                        if (IsCustomSyncEnabled)
                        {
                            this.doUpdateCustom(conn, true);
                        }
                        break;
                }

                DocumentCache.FinishUpdater(true);

                // Finally is raised only on success. A cancel ends as Aborted, and an error ends
                // as Failed through ExceptionCaught.
                this.FireEvent(SyncState.Finally);
            }
                catch (UserCancelledException cnx)
                {
                    FireEvent(SyncState.Aborted, cnx.Message);
                }
                catch (Exception e)
                {
                    ExceptionCaught(e, conn);
                    // Only catalogue downloads propagate errors. Other subjects report them
                    // through OnFailure and the Failed state alone.
                    if (subject == SyncSubject.CATALOGUE_ITEM)
                    {
                        throw;
                    }
                }
                finally
                {
                    // DoFinally logs out, confirming any downloads, disposes the connection and
                    // clears the per-sync fields.
                    DoFinally(conn);
                    IsDoingUpdate = false;
                    OnDoingUpdateFinished?.Invoke();
                }
            }
        }


        /// <summary>
        /// Maps each state to an overall percentage and writes it into the event args.
        /// PrepareItemsDoneload sets 20 and divides 65 points (75 without custom sync) among the
        /// items; DownloadInfo then shows 20 plus items done times that share, capped at 85.
        /// Example: 13 items with custom sync give 5 points each, so DownloadInfo after two
        /// DoneloadItem events shows 30.
        /// </summary>
        private void updateProgress(SyncStateEventArgs e)
        {
            switch (e.currentState)
            {
                case SyncState.Started:
                case SyncState.Logout:
                case SyncState.Connected:
                    currentProgress = 0;
                    break;
                case SyncState.LoginOk:
                    currentProgress = 5;
                    break;
                case SyncState.Connecting:
                    currentProgress = 10;
                    break;
                case SyncState.LoginFailed:
                    currentProgress = 12;
                    break;
                case SyncState.StartLogin:
                    currentProgress = 15;
                    break;
                case SyncState.SyncInProgress:
                    currentProgress = 18;
                    break;
                case SyncState.PrepareItemsDoneload:
                    currentItemIdx = 0;
                    currentProgress = 20;
                    // The cast holds because FireEvent builds DocListEventArgs for this state.
                    docToUpdateCount = ((DocListEventArgs)e).docCount; // from init step

                    int progressForObtainingItems = Instance.IsCustomSyncEnabled ? 65 : 75;
                    // With zero items the share is 0, which avoids a division by zero; progress
                    // then stays at 20 through the item phase.
                    progressByItem = docToUpdateCount > 0 ? (double)progressForObtainingItems / (double)docToUpdateCount : 0;
                    break;
                case SyncState.DownloadInfo:
                    currentProgress = 20 + (int)(currentItemIdx * progressByItem);

                    // The cap keeps the item phase below 85 if more DownloadInfo events arrive
                    // than items were counted.
                    if (currentProgress > 85)
                    {
                        currentProgress = 85;
                    }

                    break;
                case SyncState.DoneloadItem:
                    currentItemIdx++;
                    break;
                case SyncState.ShelvesInProgress:
                    currentProgress = 85;
                    break;
                case SyncState.ShelvesDone:
                    currentProgress = 90;
                    break;
                case SyncState.SyncDone:
                    currentProgress = 95;
                    break;
                case SyncState.FinalActionInProgress:
                    currentProgress = 95;
                    break;
                case SyncState.SyncCancelInProgress:
                    currentProgress = 96;
                    break;
                case SyncState.Finished:
                case SyncState.Finally:
                case SyncState.Aborted:
                    currentProgress = 100;
                    break;
                case SyncState.Failed:
                    currentProgress = 100;
                    break;
            }

            // States not listed in the switch keep the previous percentage.
            e.progress = currentProgress;
        }

        /**
        * Helper method encapsulating common synchronization procedures for initialization
        * 
        * @return false if no wifi connection is available, true otherwise.
        */

        private bool initSync()
        {

            // The NoWifi flag is read before Started is raised, because Started overwrites the
            // stored state.
            bool noWifi = NoWifi;
            FireEvent(SyncState.Started);

            // The flag read above decides whether the sync may go on.
            if (noWifi)
            {
                // Started replaced the stored NoWifi, so NoWifi is raised again. This keeps
                // IsInProgress false and makes the next doUpdate stop as well.
                FireEvent(SyncState.NoWifi);
                Log.Verbose(this, "No wifi connection found, end sync");
                return false;
            }

            return true;

        }
        #endregion
        #region different types of update
		/// <summary>
		/// Does the same work as doUpdateDocs, login then full document sync; the two subjects
		/// differ only in what doUpdate runs around them.
		/// </summary>
		private void doUpdateAll(ICoreConnection conn)
		{
			Stopwatch w = Stopwatch.StartNew();
			login(conn);

			updateDocumentsConnected(conn);

			w.Stop();
		}


		private void doUpdateDocs(ICoreConnection conn)
		{
			login(conn);

			updateDocumentsConnected(conn);
		}


		/* Synchronizes one document.
		 */
		private void doUpdateDocument(ICoreConnection conn, DocumentInfo di)
		{

			// The collected records are stored in finally, so what was gathered is saved even when
			// the sync fails or is cancelled.
			List<SyncItemInfo> syncInfo = new List<SyncItemInfo>();

			try
			{
                login(conn);

				DocumentDownloader downloader = new DocumentDownloader(conn, this, this.state == SyncState.SyncCancelInProgress);

				try
				{
                    syncInfo.AddRange(downloader.SynchronizeDoc(di, syncInfo, true));
				}
				catch (NoUpdateException nue) // no update => let the download continue
				{
					// A NoUpdateException is logged and swallowed, so doUpdate goes on to its
					// success path.
					Log.Verbose(this, nue.Message);
				}

			}
			finally
			{
				storeSyncInfo(syncInfo);
			}
		}


		/// <summary>
		/// A NoUpdateException counts as success here. No sync records are stored for a content
		/// download.
		/// </summary>
		private void downloadContentFile(ICoreConnection conn, ContentInfo content)
		{

			login(conn);
			DocumentDownloader downloader = new DocumentDownloader(conn, this, this.state == SyncState.SyncCancelInProgress);
			try
			{
                downloader.DownloadContentFile(content, conn);
			}
			catch (NoUpdateException) // no update => let the download continue
			{
			}

		}

		private void getItemFromCatalogue(ICoreConnection conn, CatalogueDownloadWrapper item)
		{
			List<SyncItemInfo> syncInfo = new List<SyncItemInfo>();

			try
			{
				// Samples are fetched without a login. Only non-sample items get the custom data
				// import, which relies on the synchronizer that login creates.
				if (!item.IsSample)
				{
					login(conn);
				}

				DocumentDownloader downloader = new DocumentDownloader(conn, this, this.state == SyncState.SyncCancelInProgress);
				PublicationId pId = downloader.GetCatalogueItem(item, syncInfo, item.IsSample);

				if (pId != null)
				{
					confirmedDownloads = new List<PublicationId>() { pId };
				}

				// A failed import is only logged, so a downloaded book is not reported as a failed
				// download.
				if (!item.IsSample && pId != null)
				{
					try
					{
						// store cutom sync data
						customSynchronizer.importOnly(conn, VersionInfo.getVersionInfo(pId.DocumentId, pId.Version));
					}
					catch (Exception ex)
					{
						Log.Warning(this, "failed to synchronize data for item id={0}, ver={1}: {2}", pId.DocumentId, pId.Version, ex);
					}
				}
			}
			catch (Exception ex)
			{
				if (item.IsSample)
				{
					// A sample whose error message ends with the 403 text, in any case, is
					// reported with a localized message, and the original exception is dropped.
					// Every other error is rethrown unchanged.
					if (ex.Message != null && ex.Message.ToLower().EndsWith(ERR_MSG_EXPIRED_REQUEST))
					{
						throw new Exception(StringResources.sample_download_err_date);
					}
				}

				throw;
			}
			finally
			{
				storeSyncInfo(syncInfo);
			}
		}

		/// <summary>
		/// shelfOnly passes fixed flags to synchronize, whose meaning is defined there. ?. skips
		/// the call when no login created a synchronizer.
		/// </summary>
		private void doUpdateCustom(ICoreConnection conn, bool shelfOnly)
		{
			Stopwatch w = Stopwatch.StartNew();

			if (shelfOnly)
			{
				customSynchronizer?.synchronize(conn, false, true, true);
			}
			else
			{
				customSynchronizer?.synchronize(conn);
			}

			w.Stop();
		}

		protected void updateDocumentsConnected(ICoreConnection conn)
		{
			Stopwatch w = Stopwatch.StartNew();
			List<SyncItemInfo> syncInfo = new List<SyncItemInfo>();

			try
			{
				// Re-enters synLock, which doUpdate already holds; Monitor allows the same thread
				// to acquire it again.
				lock (synLock)
				{
					DocumentDownloader downloader = new DocumentDownloader(conn, this, this.state == SyncState.SyncCancelInProgress);
					// The returned list replaces confirmedDownloads and is confirmed at logout.
					confirmedDownloads = downloader.SynchronizeAll(syncInfo);
				}
			}
			finally
			{
				storeSyncInfo(syncInfo);
			}

			w.Stop();
		}

		/**
		 * Helper method to store sinc info. If last info is not marked as finishes, merge last and current
		 * info, else create new one  
		 * 
		 * @param sync List of CSyncItemItem
		 * 
		 * @//see CSynchronizationInfo
		 * @//see CSyncItemInfo
		 */
		protected void storeSyncInfo(List<SyncItemInfo> sync)
		{
			Stopwatch w = Stopwatch.StartNew();

			try
			{
				if (sync == null)
				{
					return;
				}

				// store info about changed documents

				SynchronizationInfo info = null;
				var last = SynchronizationInfo.getLastSyncInfo();

				if (last != null && last.Items.Count > 0) // last was finished
				{

					bool stopSyncConnect = false;
					foreach (SyncItemInfo itm in last.Items)
					{
						if ((itm.ItemType == SyncItemType.DOC_META) && (itm.Status == SyncItemStatus.IN_PROGRESS))
						{
							// restore the item status and join current sync to the last one

							itm.Status = SyncItemStatus.OK;
							// Only the first DOC_META item still IN_PROGRESS is reset; the loop
							// stops there.
							itm.save();
							stopSyncConnect = true;
							break;
						}
					}

					info = stopSyncConnect ? last : DocObjectsFactory.CreateSynchronizationInfo();

				}
				else
				{
					info = DocObjectsFactory.CreateSynchronizationInfo();
				}

				// With no new records nothing more is saved, although a status reset above has
				// already been saved.
				if (sync.Count > 0)
				{
					info.Items.AddRange(sync);
					info.save();
				}
			}
			finally
			{
				w.Stop();
			}
		}


		// Internal helper methods

		private ICoreConnection connect()
		{
			Stopwatch w = Stopwatch.StartNew();

			try
			{
                    // Started is exempt from the cancel check and Connected is not. A pending
                    // cancel therefore throws at Connected, after the connection has been created.
                    FireEvent(SyncState.Started);
                    ICoreConnection conn = ConnectionFactory.CoreConnection();
                    FireEvent(SyncState.Connected, conn.Server);
                    return conn;
                }
			finally
			{
				w.Stop();
			}
		}

		/// <summary>
		/// Logs out only a connection that is both connected and authenticated. Logout errors are
		/// discarded so Dispose still runs, and a null connection is ignored.
		/// </summary>
		internal void disconnect(ICoreConnection conn)
		{
			Stopwatch w = Stopwatch.StartNew();

			try
			{
				if (conn != null)
				{
					// can not logout when not connected
					if (conn.IsConnected && conn.IsAuthenticated)
					{
						try
						{
							if (confirmedDownloads == null || confirmedDownloads.Count == 0)
							{
								// if no doc was downloaded or refreshed, call standard logout
								conn.Logout();
							}
							else
							{
								List<PublicationId> pubIdsList = new List<PublicationId>();
								foreach (PublicationId pubId in confirmedDownloads)
								{
									// Duplicates are dropped using PublicationId equality; for
									// example {A, A, B} becomes {A, B} before confirmation,
									// together with any revoked book ids.
									if (!pubIdsList.Contains(pubId))
									{
										pubIdsList.Add(pubId);
									}
								}

								conn.LogoutConfirmed(pubIdsList, removedLocalBooks?.ToArray());
							}
						}
						catch (Exception) { }
					}

					conn.Dispose();
				}
			}
			finally
			{
				w.Stop();
			}
		}

		/**
		 * Authenticate user by login profile. Send user data as well.
		 * 
		 * @throws CSocketException
		 * @throws CCommunicationException
		 * @throws CInvalidResponsePacketException
		 * @throws CInvalidRequestPacketException
		 */
		public void login(ICoreConnection conn, bool sendStats = true)
		{
            // stop autosync during sync
            AutoSyncHandler.waitForAutoSyncFinish();
			Stopwatch w = Stopwatch.StartNew();
			// StartLogin is not exempt from the cancel check, so a pending cancel throws here
			// before any request is sent. The preceding wait keeps auto sync from running at the
			// same time as this login.
			FireEvent(SyncState.StartLogin);
			doLogin(conn, sendStats);
            // Each login replaces the synchronizer and records whether a cancel was pending at
            // that moment.
            customSynchronizer = new CustomSynchronizer(this, this.state == SyncState.SyncCancelInProgress);

			w.Stop();
		}

        /// <summary>
        /// Sends the login request, disconnects the connection, feeds the unlimited data, marks the
        /// sent statistics and handles revoked books, all under _doLoginLock.
        /// </summary>
        internal void doLogin(ICoreConnection conn, bool sendStats = true)
        {
            Stopwatch w = Stopwatch.StartNew();
            lock (_doLoginLock)
            {
                var loginRequestResult = CreateLoginRequest(sendStats);

                var request = loginRequestResult.Item1;

                Stopwatch timer = Stopwatch.StartNew();

                LoginUnlimitedResponse response = conn.Login(request);

                timer.Stop();

                conn.Disconnect();

                if (response != null)
                {
                    // The unlimited update runs only when the login returned a response.
                    ProcessUnlimitedUpdate(response);
                }

                // Statistics are marked as sent only when the request carried some. The keys come
                // from CreateLoginRequest, so statistics count as sent only after this login call
                // returns.
                if (request.StatsCount > 0)
                {
                    TimeStatsInfo.MarkStatsAsSend(loginRequestResult.Item2);
                    DocDb.Instance.SynchronizationDates.LastSyncTime = DateTime.Now;
                }

                long[] revokedBooks = response.RevokedBooks;
                if (revokedBooks != null && revokedBooks.Length > 0)
                {
                    RemoveLocalBooks(revokedBooks);
                }
            }
            w.Stop();
        }

        /// <summary>
        /// Builds the request from configuration, with UTF-8 credentials and a missing sequence
        /// number sent as 0. It returns the request together with the keys of any statistics
        /// attached to it.
        /// </summary>
        private Tuple<LoginRequest, IEnumerable<long>> CreateLoginRequest(bool sendStats = true)
        {
            AbstractUnlimitedInfo state = Config.Instance.GetCurrentUnlimitedState();
            var request = new LoginRequest
            {
                AppVersion = Platform.Instance.NativeLib.AppVersionString,
                DeviceId = Config.Instance.DeviceId,
                ClientSequenceNumber = state.SequenceNumber ?? 0,
                NewWordsRead = 0, // not available on android
                Password = Encoding.UTF8.GetBytes(Config.Instance.Password),
                User = Encoding.UTF8.GetBytes(Config.Instance.UserName),
                PushId = Config.Instance.PushRegistrationId
            };

            // Statistics go out only when the caller allows it and either the unlimited state is
            // neither KeyWasRevoked nor None, or time-data sync is on. Example: state None with
            // SyncTimeData off sends none; with it on, they are sent.
            var sendStatsNow = ((state.State != UnlimitedState.KeyWasRevoked
                    && state.State != UnlimitedState.None) 
                    || Config.Instance.SyncSettings.SyncTimeData);
            var keysToMarkAsSend = Enumerable.Empty<long>();
            if (sendStatsNow && sendStats)
            {
                keysToMarkAsSend = TimeStatsRetriever.SetupReadSessionData(request);
            }

            return new Tuple<LoginRequest, IEnumerable<long>>(request, keysToMarkAsSend);
        }

        /// <summary>
        /// For each revoked id, deletes the existing content files of the latest version, marks
        /// that version revoked, clears its content and saves it. A failure for one book is logged,
        /// that id is left out, and the loop continues. Each call replaces the list.
        /// </summary>
        private void RemoveLocalBooks(long[] ids)
        {
            this.removedLocalBooks = new List<long>(ids.Length);
            foreach (long bookId in ids)
            {
                try
                {
                    VersionInfo bookVersion = VersionInfo.getLatestVersion(bookId);
                    if (bookVersion != null)
                    {
                        foreach (ContentInfo content in bookVersion.GetContent())
                        {
                            if (Docs.Exists(content))
                            {
                                Docs.Delete(content);
                            }
                        }

                        bookVersion.IsRevoked = true;
                        bookVersion.ClearContent();
                        bookVersion.save();
                    }

                    // The id is recorded even when no local version exists.
                    removedLocalBooks.Add(bookId);
                }
                catch (Exception e)
                {
                    Log.Warning(this, string.Format("failed to delete content for revoked book {0}: {1}", bookId, e));
                }
            }
        }

        /// <summary>
        /// disconnect must run before confirmedDownloads and removedLocalBooks are cleared, because
        /// the confirmed logout reads them.
        /// </summary>
        private void DoFinally(ICoreConnection conn)
        {
            disconnect(conn);
            conn = null;
			customSynchronizer = null;
            confirmedDownloads = null;
            removedLocalBooks = null;
			FinallyEnded();
		}

		/// <summary>
		/// Logs the error with server and port, or NULL when there is no connection, then raises
		/// OnFailure and the Failed state. Failed is exempt from the cancel check, so it is still
		/// raised after a cancel.
		/// </summary>
		private void ExceptionCaught(Exception e, ICoreConnection conn)
		{
			Log.Error("Update all failed. Connection={0}:{1}. Exception: {2} at {3}", conn != null ? conn.Server : "NULL",
							conn != null ? "" + conn.Port : "NULL",
							e.Message, e.StackTrace);

			Exception exception = e;
			if (OnFailure != null)
			{
				OnFailure(exception);
			}

            FireEvent(SyncState.Failed, exception);
        }

        #endregion
        #region thread support
        /// <summary>
        /// Blocks until IsInProgress is false. Monitor.Wait releases stateLock while sleeping, so
        /// FireEvent can proceed, and the PulseAll on Finally, Aborted or Failed wakes the waiter
        /// to check again.
        /// </summary>
        public void WaitForSyncEnd()
        {
            lock (stateLock)
            {
                while (IsInProgress)
                {
                    Monitor.Wait(stateLock);
                }
            }
        }

        internal void FireSynchrobookEmerge(SynchrobookEmergeEventArgs args)
        {
            if (OnSynchrobookEmerged != null)
            {
                OnSynchrobookEmerged(args);
            }
        }

        public void FireEvent(SyncState curr, params object[] args)
        {
            lock (stateLock)
            {
                // Once a cancel is requested, only the states listed are accepted. Any other
                // throws UserCancelledException before the state changes, which is how work
                // already in flight is interrupted.
                if (state == SyncState.SyncCancelInProgress && curr != SyncState.Started
                        && curr != SyncState.FinalActionInProgress
                        && curr != SyncState.ItemDownloadFailed
                        && curr != SyncState.SyncCancelInProgress
                        && curr != SyncState.Finally
                        && curr != SyncState.Aborted
                        && curr != SyncState.Failed
                        && curr != SyncState.FileDownloadFailed)
                {
                    throw new UserCancelledException();
                }

                try
                {
                    // The state is stored before the args are built, so the catch below only needs
                    // to restore the same value.
                    this.state = curr;
                    SyncStateEventArgs args_m = null;

                    switch (curr)
                    {
                        case SyncState.Finally:
                        case SyncState.Aborted:
                            Monitor.PulseAll(stateLock);
                            break;
                        case SyncState.DoneloadItem:
                            args_m = new DownloadDoneEventArgs();
                            ((DownloadDoneEventArgs)args_m).DownloadInfo = (SyncItemInfo)args[0];
                            lock (progressListeners)
                            {
                                foreach (DocumentDownloadNotification l in progressListeners)
                                {
                                    l.documentDownloaded();
                                }
                            }
                            break;
                        case SyncState.Failed:
                            Monitor.PulseAll(stateLock);
                            args_m = new SyncStateEventArgs();
                            // Failed without an argument gets a generic exception, so handlers
                            // always receive an error.
                            args_m.error = (args.Length > 0 ? (Exception)args[0] : new Exception("e_unknown"));
                            break;
                        case SyncState.Connected:
                            args_m = new SyncConnectionEventArgs();
                            ((SyncConnectionEventArgs)args_m).server = (string)args[0];
                            break;
                        case SyncState.PrepareItemsDoneload:
                            args_m = new DocListEventArgs();
                            ((DocListEventArgs)args_m).docCount = (int)args[0];
                            break;
                        case SyncState.DownloadInfo:
                            AbstractListItem itm = (AbstractListItem)args[0];
                            args_m = new DocDownloadEventArgs() { docName = itm.Name, downloadSize = itm.Size };
                            lock (progressListeners)
                            {
                                foreach (DocumentDownloadNotification l in progressListeners)
                                {
                                    l.startDownload(itm);
                                }
                            }
                            break;
                        case SyncState.DownloadDependency:
                            args_m = new DependencyDownloadEventArgs();
                            ((DependencyDownloadEventArgs)args_m).docName = (string)args[0];
                            ((DependencyDownloadEventArgs)args_m).dependencyName = (string)args[1];
                            ((DependencyDownloadEventArgs)args_m).downloadSize = (int)args[2];
                            break;
                        case SyncState.CustomDataSyncInProgress:
                            args_m = new CustomPluginSyncEventArgs();
                            ((CustomPluginSyncEventArgs)args_m).pluginName = (string)args[0];
                            break;
                        case SyncState.ItemDownloadFailed:
                            args_m = new ItemDownloadFailedEventArgs();
                            ((ItemDownloadFailedEventArgs)args_m).reason = (string)args[1];
                            ((ItemDownloadFailedEventArgs)args_m).docName = (string)args[0];
                            break;
                        case SyncState.NoWifi:
                            args_m = new SyncStateEventArgs();
                            break;
                        // The file-level states only notify download listeners and return early:
                        // they raise no OnStateChanged and compute no progress, although the state
                        // has already been set.
                        case SyncState.FileDownloadStarted:
                            FileMetadata fMetadata = (FileMetadata)args[0];
                            lock (progressListeners)
                            {
                                foreach (DocumentDownloadNotification l in progressListeners)
                                {
                                    l.startFileDownload(fMetadata);
                                }
                            }
                            return;
                        case SyncState.FileDownloadCancelled:
                            lock (progressListeners)
                            {
                                foreach (DocumentDownloadNotification l in progressListeners)
                                {
                                    l.fileDownloadCancelled();
                                }
                            }
                            return;
                        case SyncState.FileDownloadFailed:
                            Exception e = (Exception)args[0];
                            lock (progressListeners)
                            {
                                foreach (DocumentDownloadNotification l in progressListeners)
                                {
                                    l.fileDownloadFailed(e);
                                }
                            }
                            return;
                        case SyncState.FileDownloaded:
                            lock (progressListeners)
                            {
                                foreach (DocumentDownloadNotification l in progressListeners)
                                {
                                    l.fileDownloaded();
                                }
                            }
                            return;
                        case SyncState.FileChunkDownloaded:
                            int length = (int)args[0];
                            lock (progressListeners)
                            {
                                foreach (DocumentDownloadNotification l in progressListeners)
                                {
                                    l.fileChunkDownloaded(length);
                                }
                            }
                            return;
                        default:
                            args_m = new SyncStateEventArgs();
                            break;
                    }

                    if (args_m == null)
                    {
                        args_m = new SyncStateEventArgs();
                    }

                    args_m.currentState = curr;

                    this.updateProgress(args_m);

                    var evt = OnStateChanged;
                    if (evt != null)
                    {
                        evt(args_m);
                    }
                }
                catch (Exception)
                {
                    // Any exception from a cast or a handler is swallowed here, leaving the state
                    // as curr.
                    this.state = curr;
                }
            }
        }
        #endregion

        /// <summary>
        /// Ignores events that lack an argument or a document version. Auto sync starts only when
        /// the event asks for it and the version has a last access time. Exceptions are logged
        /// rather than passed on.
        /// </summary>
        public void Consume(DocumentClosedEvent evnt)
        {
            
            try
            {

                if(evnt == null || evnt.Argument == null)
                {
                    return;
                }
                
                if(evnt.Argument.DocumentVersion == null)
                {
                    return;
                }


                if (evnt.StartAutoSync)
                {
                    if (evnt.Argument.DocumentVersion.LastAccess.HasValue)
                    {

                        AutoSyncHandler.syncBookData(evnt.Argument.DocumentVersion, true, true, true, true);
                    }
                }

            } catch (Exception ex)
            {
                Ralmetra.Core.Utils.Diag.Log.Error("SyncManager.DocumentClosedEvent: {0} {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }

        }

        public void Register(MainEventLoop loop)
        {
            // Registers the static instance, not the object this method is called on.
            loop.registerEventProvider(instance);
            EventConsumers.Register<DocumentClosedEvent, SyncManager>(instance);
        }
        /// <summary>
        /// Opens a connection directly, without connect, so no Started or Connected event is
        /// raised. It logs in, fetches the mapping of the audio document to the linked ebook's id
        /// and version, and stores it. Errors propagate, but the connection is always closed and
        /// Finally raised.
        /// </summary>
        public void DownloadAudioMapping(VersionInfo audio)
        {
            ICoreConnection conn = ConnectionFactory.CoreConnection();

            try
            {

                this.login(conn);

                VersionInfo ebook = VersionInfo.getById((long)audio.LinkedEbookVersionId);

                AudioMappingResponse mapping = conn.GetAudioMapping(audio.DocumentId, ebook.DocumentId, ebook.Version);

                DocumentDownloader downloader = new DocumentDownloader(conn, Instance, false);

                downloader.StoreAudioMapping(audio, mapping);
            }
            finally
            {
                disconnect(conn);
                FireEvent(SyncState.Finally);
            }

        }

        private bool HasBooksToUpdateToAudioBooks()
        {
            var entries = ItemSearch.FindBooks(new SearchArgument
            {
                AllowEbooks = true,
                AllowedContent = ContentType.EPUB,
                IncludeSamples = false
            });
            // True when any non-sample EPUB entry is an unlimited one.
            return entries.Where(x => x.IsUnlimited).Any();
        }

        /// <summary>
        /// Returns false when no non-sample EPUB entry shares the version's document id, or when
        /// refreshing fails (the error is logged). Otherwise it stores unlimited data for each
        /// listed item and returns true. The connection is always closed and Finally raised.
        /// </summary>
        private bool UpdateAudioVersion(VersionInfo versionInfo)
        {
            var entries = ItemSearch.FindBooks(new SearchArgument
            {
                AllowEbooks = true,
                AllowedContent = ContentType.EPUB,
                IncludeSamples = false
            });
            var book = entries.FirstOrDefault(x => x.DocumentId == versionInfo.DocumentId);
            if (book == null)
            {
                return false;
            }
            ICoreConnection connection = ConnectionFactory.CoreConnection();
            try
            {
                this.login(connection);
                var docDownloader = new DocumentDownloader(connection, Instance, false);
                List<AbstractListItem> list = docDownloader.GetSingleItemDocumentList(book.DocumentId, book.DocumentName, book.Version, true, false);
                foreach (AbstractListItem item in list)
                {
                    DownloadUtils.StoreUnlimitedData(item, book);
                    book.save();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Warning("SyncManager", ex.Message);
                return false;
            }
            finally
            {
                disconnect(connection);
                FireEvent(SyncState.Finally);
            }
        }

        /// <summary>
        /// Returns the ids of books that could not be updated. The list starts with every unlimited
        /// id and each success removes one. If login fails, the finished flag stays unset and all
        /// ids come back.
        /// </summary>
        private List<long> UpdateAudioVersions()
        {
            List<long> audiobookIdsThatFailedToUpdate = new List<long>();

            lock (synLock)
            {
                var entries = ItemSearch.FindBooks(new SearchArgument
                {
                    AllowEbooks = true,
                    AllowedContent = ContentType.EPUB,
                    IncludeSamples = false
                });
                var filteredEntries = entries.Where(x => x.IsUnlimited).ToList();

                if (!filteredEntries.Any())
                {
                    Config.Instance.WasUpdateToAudiobooksFinished = true;
                    return audiobookIdsThatFailedToUpdate;
                }

                // From here the list holds every id still to update, so a book that throws stays
                // in it.
                audiobookIdsThatFailedToUpdate = filteredEntries.Select(book => book.DocumentId).ToList();
                ICoreConnection connection = ConnectionFactory.CoreConnection();
                try
                {
                    this.login(connection);
                    var docDownloader = new DocumentDownloader(connection, Instance, false);
                    int totalBooksToUpdate = filteredEntries.Count;
                    int updatedBooks = 0;

                    foreach (VersionInfo versionInfo in filteredEntries)
                    {
                        try
                        {
                            List<AbstractListItem> list = docDownloader.GetSingleItemDocumentList(versionInfo.DocumentId, versionInfo.DocumentName, versionInfo.Version, true, false);
                            foreach (AbstractListItem item in list)
                            {
                                DownloadUtils.StoreUnlimitedData(item, versionInfo);
                                versionInfo.save();
                            }

                            audiobookIdsThatFailedToUpdate.Remove(versionInfo.DocumentId);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("SyncManager", ex.Message);
                            continue;
                        }
                        finally
                        {
                            // Progress is raised after every book, whether it updated or failed.
                            // Integer truncation gives 33, 66 and 100 for 3 books.
                            updatedBooks++;
                            var eventArgs = new AudioUpdateProgressEventArgs
                            {
                                progress = (int)((double)updatedBooks / totalBooksToUpdate * 100)
                            };
                            OnAudioUpdateProgressChanged?.Invoke(eventArgs);
                        }
                    }

                    // The flag is set once the loop ends, even if some books failed; those come
                    // back in the returned list.
                    Config.Instance.WasUpdateToAudiobooksFinished = true;
                }
                catch (Exception ex)
                {
                    Log.Warning("SyncManager", ex.Message);
                }
                finally
                {
                    disconnect(connection);
                    FireEvent(SyncState.Finally);
                }
            }

            return audiobookIdsThatFailedToUpdate;
        }

        /// <summary>
        /// Checks if all books documents that were downloaded during a or b unlimited should be updated to new audio books data structure.
        /// </summary>
        /// <returns></returns>
        public bool MustUpdateAudiobooks()
        {
            // True only when unlimited access exists, the migration has not finished, and at least
            // one unlimited EPUB entry is stored.
            if (Config.Instance.GetUnlimitedAccess() != UnlimitedAccess.NONE && !Config.Instance.WasUpdateToAudiobooksFinished && HasBooksToUpdateToAudioBooks())
            {
                return true;
            }

            return false;
        }

        public List<long> UpdateAudiobooksInfo()
        {
            // Without unlimited access, or once finished, it returns null and sets the flag, so
            // MustUpdateAudiobooks reports false from then on.
            if (Config.Instance.GetUnlimitedAccess() != UnlimitedAccess.NONE && !Config.Instance.WasUpdateToAudiobooksFinished)
            {
                return UpdateAudioVersions();
            }
            else
            {
                Config.Instance.WasUpdateToAudiobooksFinished = true;

                return null;
            }
        }

        /// <summary>
        /// Updates book file associated with the version. Should be called when trying to open file that
        /// should be audiobook next to ebook but it is not because book is downloaded with pre v9 version.
        /// </summary>
        /// <param name="versionInfo"></param>
        /// <returns></returns>
        public bool UpdateAudiobookInfo(VersionInfo versionInfo)
        {
            // Refreshes a single version through the same path UpdateAudioVersion uses, returning
            // false when the book isn't found or the refresh fails.
            return UpdateAudioVersion(versionInfo);
        }
    }
}
