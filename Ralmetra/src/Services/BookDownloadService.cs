/*
 * Runs book and sample downloads in an Android started service and reports them through broadcasts
 * and a foreground notification. The static Download* methods add a key to the shared
 * _processQueue, refuse keys already there, and start the service with an intent; OnStartCommand
 * hands each intent to a background task in HandleIntent. Tasks take _downloadLock one at a time,
 * copy the intent into per-download instance fields, and then fetch a sample, buy and download a
 * catalogue book, or download a local version through LazyDownloadWorkflow, which calls back into
 * this class through its IUIDownloadableItem and IUIMessageBox members. Terminal paths call
 * NotifyFinished, which broadcasts FinishedAction and releases the task's wait. When _processQueue
 * empties, the service leaves the foreground and stops itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Ralmetra.Android.AudioPlayer;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Helpers;
using Ralmetra.Mobile.AudioPlayer.Synchrobooks;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Catalogue;
using Ralmetra.Reader.Sync.Content;
using Newtonsoft.Json;
using Android.Runtime;

namespace Ralmetra.Services
{
    /// <summary>
    /// Started-only Android service; each start intent describes one download, and the static
    /// members below are the entry points and queue queries used from outside.
    /// </summary>
    [Service(Name = "ralmetra.services.BookDownloadService")]
    public class BookDownloadService : Service, IUIDownloadableItem, IUIMessageBox
    {
        /// <summary>
        /// Broadcast action names sent by NotifyStarted, UpdateDownloadProgress and NotifyFinished;
        /// receivers filter on these strings.
        /// </summary>
        public const string ProgressAction = "book_download_progress";
        public const string StartedAction = "book_download_started";
        public const string FinishedAction = "book_download_finished";

        /// <summary>
        /// Intent extra keys shared by the starter intents and the outgoing broadcasts.
        /// ErrorMsgExtra and ErrorExtra hold the same key string, and the finished broadcast writes
        /// its message under ErrorExtra.
        /// </summary>
        public const string ProgressExtra = "progress";
        public const string SucceedExtra = "succeed";
        public const string PreparingExtra = "preparing";
        public const string ErrorMsgExtra = "error";
        public const string IsUnlimitedExtra = "is_unlimited";
        public const string IsFreeOfCharge = "is_free_of_charge";
        public const string IsSampleExtra = "is_sample";
        public const string DetailsExtra = "details";
        public const string DetailsTypeExtra = "details_type";
        public const string IdExtra = "id";
        public const string ErrorExtra = "error";
        public const string CatalogueIdExtra = "catalogue_id";
        public const string TitleExtra = "title";

        /// <summary>
        /// _serviceStartLock makes each static starter's queue check and StartService call a single
        /// step; _downloadLock serializes the HandleIntent tasks.
        /// </summary>
        private static object _serviceStartLock = new object();
        private static object _downloadLock = new object();
        /// <summary>
        /// Static so UI code can query them through HasSampleInQueue and HasBookInQueue without a
        /// service instance. _samplesQueue holds sample item ids while a DownloadHandler runs;
        /// _booksQueue holds catalogue or document ids from purchase or download start until the
        /// end callback.
        /// </summary>
        private static HashSet<long> _samplesQueue = new HashSet<long>();
        private static HashSet<long> _booksQueue = new HashSet<long>();
        /// <summary>
        /// Holds the key each starter added; HandleIntent's finally removes _catalogueId, and the
        /// service stops once the set is empty. It is guarded by its own lock, so readers don't
        /// need _serviceStartLock.
        /// </summary>
        private static HashSet<long> _processQueue = new HashSet<long>();

        private static readonly String Tag = typeof (BookDownloadService).ToString();
        private DownloadHandler _downloadHandler;
        /// <summary>
        /// Set by NotifyFinished, or directly, to release the WaitOne that holds HandleIntent
        /// inside _downloadLock.
        /// </summary>
        private ManualResetEvent _downloadCompletedEvent;

        /// <summary>
        /// Released by UnlimitedPurchaseReceiver when the transaction service reports a buy result
        /// or a login request.
        /// </summary>
        private ManualResetEvent _unlimitedPurchaseCompletedEvent;

        private UnlimitedPurchaseReceiver _unlimitedPurchaseReceiver;
        /// <summary>
        /// Written by the receiver before it sets _unlimitedPurchaseCompletedEvent and read by
        /// PurchaseBook after the wait.
        /// </summary>
        private bool _unlimitedPurchaseSucceed;
        private bool _unlimitedPurchasePreparing;

        /// <summary>
        /// Per-download state copied from the current intent and read by every callback and
        /// broadcast; it describes only the download of the task that holds _downloadLock.
        /// </summary>
        private long _id;
        private long _catalogueId;
        private bool _isSample;
        private bool _isUnlimited;
        private string _title;

        /// <summary>
        /// Null until the first progress callback; while null, the notification shows an
        /// indeterminate bar.
        /// </summary>
        private int? _lastProgress = null;
        /// <summary>
        /// Makes NotifyStarted send at most one StartedAction per service object, because nothing
        /// here resets it.
        /// </summary>
        private bool _startAlreadyNotified = false;
        /// <summary>
        /// Filled by ShowMessage during LazyDownloadWorkflow.startDownload and checked by
        /// DownloadBook afterwards.
        /// </summary>
        private string _downloadError;

        /// <summary>
        /// Start of the 500 ms throttle window in UpdateDownloadProgress; MinValue lets the first
        /// change through.
        /// </summary>
        private DateTime _lastProgressUpdate = DateTime.MinValue;

        /// <summary>
        /// Resolved from the IoC container on every access, not cached.
        /// </summary>
        private static Ralmetra.Core.AudioPlayer.Services.ILogService LogService => IoCContainer.Instance.Resolve<Ralmetra.Core.AudioPlayer.Services.ILogService>();

        private static ILocalize Localize => IoCContainer.Instance.Resolve<ILocalize>();

        private static INotificationHelper NotificationHelper => IoCContainer.Instance.Resolve<INotificationHelper>();

        static INotificationIdProvider NotificationIdProvider => IoCContainer.Instance.Resolve<INotificationIdProvider>();

        /// <summary>
        /// The same id serves StartForeground and the later Notify calls, so progress updates
        /// replace the foreground notification.
        /// </summary>
        private static int NotificationId => NotificationIdProvider.BookDownloadNotification;

        /// <summary>
        /// Queues a sample download keyed by the catalogue item id and returns false if that key is
        /// already being processed. The item travels as JSON plus its assembly-qualified type name,
        /// because an intent extra can't carry the object itself.
        /// </summary>
        public static bool DownloadSample(Context context, DetailedItemNewResponse item)
        {
            LogService.LogEvent(Tag, $"DownloadSample started for item id={item.Id} title={item.Title}");

            lock (_serviceStartLock)
            {
                var id = item.Id;

                lock (_processQueue)
                {
                    if (_processQueue.Contains(id))
                    {
                        LogService.LogEvent(Tag, $"DownloadSample item id={item.Id} already in queue");
                        return false;
                    }
                    _processQueue.Add(id);
                    LogService.LogEvent(Tag, $"DownloadSample item id={item.Id} added to queue");
                }

                var detailsSerialized = JsonConvert.SerializeObject(item);
                var intent = new Intent(context, typeof (BookDownloadService));
                intent.PutExtra(DetailsExtra, detailsSerialized);
                intent.PutExtra(DetailsTypeExtra, item.GetType().AssemblyQualifiedName);
                intent.PutExtra(IsSampleExtra, true);

                context.StartService(intent);
                return true;
            }
        }

        /// <summary>
        /// Takes a local version id but keys the process queue by that version's DocumentId, so two
        /// versions of one document can't be queued at once. Returns false when the version isn't
        /// found locally or the document is already queued.
        /// </summary>
        public static bool DownloadBook(Context context, long id)
        {
            LogService.LogEvent(Tag, $"DownloadBook started for item id={id}");

            lock (_serviceStartLock)
            {
                var versionInfo = VersionInfo.getById(id);
                if (versionInfo == null)
                {
                    LogService.LogEvent(Tag, $"DownloadBook versionInfo not found for item id={id}");
                    return false;
                }

                long docId = versionInfo.DocumentId;
                lock (_processQueue)
                {
                    if (_processQueue.Contains(docId))
                    {
                        LogService.LogEvent(Tag, $"DownloadBook item id={docId} already in queue");
                        return false;
                    }
                    _processQueue.Add(docId);
                    LogService.LogEvent(Tag, $"DownloadBook item id={docId} added to queue");
                }

                var intent = new Intent(context, typeof (BookDownloadService));
                // The intent carries the version id, which HandleIntent's DownloadBook path looks
                // up again.
                intent.PutExtra(IdExtra, id);
                context.StartService(intent);
                return true;
            }
        }

        /// <summary>
        /// Queues a purchase-then-download under unlimited access, keyed by catalogue id and passed
        /// in IdExtra.
        /// </summary>
        public static bool DownloadBookUnlimited(Context context, long catalogueId)
        {
            LogService.LogEvent(Tag, $"DownloadBookUnlimited started for item id={catalogueId}");

            lock (_serviceStartLock)
            {
                lock (_processQueue)
                {
                    if (_processQueue.Contains(catalogueId))
                    {
                        LogService.LogEvent(Tag, $"DownloadBookUnlimited item id={catalogueId} already in queue");
                        return false;
                    }
                    _processQueue.Add(catalogueId);
                    LogService.LogEvent(Tag, $"DownloadBookUnlimited item id={catalogueId} added to queue");
                }

                var intent = new Intent(context, typeof (BookDownloadService));
                intent.PutExtra(IdExtra, catalogueId);
                intent.PutExtra(IsUnlimitedExtra, true);
                context.StartService(intent);
                return true;
            }
        }

        /// <summary>
        /// Same flow as DownloadBookUnlimited, but this flag lets PurchaseBook skip the
        /// unlimited-access check.
        /// </summary>
        public static bool DownloadFreeOfChargeBook(Context context, long catalogueId)
        {
            LogService.LogEvent(Tag, $"DownloadFreeOfChargeBook started for item id={catalogueId}");

            lock (_serviceStartLock)
            {
                lock (_processQueue)
                {
                    if (_processQueue.Contains(catalogueId))
                    {
                        LogService.LogEvent(Tag, $"DownloadFreeOfChargeBook item id={catalogueId} already in queue");
                        return false;
                    }
                    _processQueue.Add(catalogueId);
                    LogService.LogEvent(Tag, $"DownloadFreeOfChargeBook item id={catalogueId} added to queue");
                }

                var intent = new Intent(context, typeof (BookDownloadService));
                intent.PutExtra(IdExtra, catalogueId);
                intent.PutExtra(IsFreeOfCharge, true);
                context.StartService(intent);
                return true;
            }
        }

        /// <summary>
        /// True from the point DownloadSample adds the id until DownloadCompleted removes it.
        /// </summary>
        public static bool HasSampleInQueue(long id)
        {
            lock (_samplesQueue)
            {
                return _samplesQueue.Contains(id);
            }
        }

        public static bool HasBookInQueue(long id)
        {
            lock (_booksQueue)
            {
                return _booksQueue.Contains(id);
            }
        }

        /// <summary>
        /// Checks the keys the starters add: the document id for DownloadBook and the catalogue
        /// item id for the other starters.
        /// </summary>
        public static bool IsProcessingDocWithId(long docId)
        {
            lock (_processQueue)
            {
                return _processQueue.Contains(docId);
            }
        }

        public BookDownloadService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BookDownloadService()
        {
        }

        /// <summary>
        /// Started-only service, so binding is refused.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Returns at once while the work runs on a task; Sticky asks Android to restart the
        /// service if the system kills it.
        /// </summary>
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            HandleIntent(intent);
            return StartCommandResult.Sticky;
        }

        protected void HandleIntent(Intent intent)
        {
            // Each intent gets its own task, and the tasks wait on _downloadLock, so downloads run
            // one at a time.
            Task.Factory.StartNew(() =>
                {
                    lock (_downloadLock)
                    {
                    try
                    {
                        LogService.LogEvent(Tag, "HandleIntent started");
                        // -1 when the intent has no id, as with sample intents, which take their
                        // ids from the details JSON instead.
                        _id = intent.GetLongExtra(IdExtra, -1);
                        _isSample = intent.GetBooleanExtra(IsSampleExtra, false);
                        _isUnlimited = intent.GetBooleanExtra(IsUnlimitedExtra, false);
                        bool isFreeOfCharge = intent.GetBooleanExtra(IsFreeOfCharge, false);
                        string detailsSerialized = intent.GetStringExtra(DetailsExtra);
                        // GetType with false returns null for an unresolved name instead of
                        // throwing. The type only gates the sample branch below; the JSON is
                        // always read as DetailedItemNewResponse.
                        var detailsType = (detailsSerialized != null) ? Type.GetType(intent.GetStringExtra(DetailsTypeExtra), false) : null;
                        DetailedItemNewResponse detailsItem = null;
                        LogService.LogEvent(Tag, $"HandleIntent id={_id} isSample={_isSample} isUnlimited={_isUnlimited} details==null ? {detailsSerialized == null}, isFreeOfCharge={isFreeOfCharge}");

                        if (_isSample && detailsSerialized != null)
                        {
                            detailsItem = JsonConvert.DeserializeObject<DetailedItemNewResponse>(detailsSerialized);
                            if (detailsItem == null)
                            {
                                LogService.LogEvent(Tag, "HandleIntent cannot deserialize detailsItem");
                                // Returning here still runs the finally block.
                                return;
                            }
                            _title = detailsItem.Title;
                            LogService.LogEvent(Tag, "HandleIntent detailsItem deserialized");
                        }

                        // Comes after the fields above are set, because BuildNotification reads
                        // _isSample and _title.
                        StartForeground(NotificationId, BuildNotification());

                        // The per-download fields (_id, _catalogueId, _title, _isSample and
                        // others) are instance fields shared by every queued intent. This lock and
                        // the wait inside it keep one download using them at a time; the outer
                        // lock on the same object also covers the writes above and the cleanup.
                        lock (_downloadLock)
                        {
                            // A fresh unset event for each download; whichever path finishes the
                            // download sets it.
                            _downloadCompletedEvent = new ManualResetEvent(false);

                            if (_isSample && detailsType != null)
                            {
                                DownloadSample(detailsItem);
                            }
                            else if (!_isSample)
                            {
                                if (_isUnlimited || isFreeOfCharge)
                                {
                                    // These starters pass a catalogue id in IdExtra, so it becomes
                                    // _catalogueId; _id is replaced with the local version id
                                    // after purchase.
                                    _catalogueId = _id;
                                    // Marks the book as queued for HasBookInQueue while the
                                    // purchase runs; DownloadBook adds it again, which the HashSet
                                    // ignores.
                                    AddBookToQueue();

                                    if (PurchaseBook(isFreeOfCharge))
                                    {
                                        // Maps the catalogue id to the newest local version,
                                        // because DownloadBook() looks versions up by their Id and
                                        // not by catalogue id.
                                        var localItem = VersionInfo.getLatestVersion(_catalogueId);
                                        LogService.LogEvent(Tag, $"HandleIntent localItem[{_catalogueId}]==null ? {localItem == null}");
                                        if (localItem != null)
                                        {
                                            _id = localItem.Id;
                                            DownloadBook();
                                        }
                                        else
                                        {
                                            RemoveBookFromQueue();
                                            NotifyFinished(false);
                                        }
                                    }
                                    else
                                    {
                                        // On each false path PurchaseBook has already called
                                        // NotifyFinished, which set the event; setting a
                                        // ManualResetEvent twice has no further effect.
                                        RemoveBookFromQueue();
                                        _downloadCompletedEvent.Set();
                                    }
                                }
                                else
                                {
                                    // Plain DownloadBook intents carry a local version id, which
                                    // DownloadBook() uses directly.
                                    DownloadBook();
                                }
                            }

                            // Blocks this task, still inside _downloadLock, until NotifyFinished
                            // or Set runs. Every branch has to end in one of them, or later
                            // intents wait forever.
                            _downloadCompletedEvent.WaitOne();
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is reported and swallowed, and no FinishedAction is sent
                        // from here.
                        BlackBox.TrySendReport(e, $"BookDownloadService in HandleIntent for id = {_id} isSample = {_isSample} isUnlimited = {_isUnlimited}");
                    }
                    finally
                    {
                        lock (_processQueue)
                        {
                            // On its normal path each branch sets _catalogueId to the key its
                            // starter added: the catalogue item id, the catalogue id, or the
                            // version's DocumentId.
                            _processQueue.Remove(_catalogueId);

                            // Other queued workers still hold keys here, so the service stays in
                            // the foreground until the last one ends.
                            if (_processQueue.Count == 0)
                            {
                                StopForeground(true);
                                StopSelf();
                            }
                        }
                    }
                    }
                });
        }

        /// <summary>
        /// Both queue helpers key _booksQueue by the current _catalogueId, so they must run after
        /// that field is set for this download.
        /// </summary>
        void RemoveBookFromQueue()
        {
            lock (_booksQueue)
            {
                _booksQueue.Remove(_catalogueId);
                LogService.LogEvent(Tag, $"RemoveBookFromQueue({_catalogueId})");
            }
        }

        void AddBookToQueue()
        {
            lock (_booksQueue)
            {
                _booksQueue.Add(_catalogueId);
                LogService.LogEvent(Tag, $"AddBookToQueue({_catalogueId})");
            }
        }

        /// <summary>
        /// Returns true when the book is ready for DownloadBook: bought just now, already bought
        /// and present locally, or already bought and handed to SyncManager.downloadFromCatalogue.
        /// Every false return has already called NotifyFinished.
        /// </summary>
        bool PurchaseBook(bool isFreeOfCharge)
        {
            try
            {
                LogService.LogEvent(Tag, $"PurchaseBook started isFreeOfCharge={isFreeOfCharge}");

                // Only full unlimited access or the free-of-charge flag may buy here; anything
                // else drops to the failure near the end.
                if (Config.Instance.GetUnlimitedAccess() == UnlimitedAccess.FULL
                    || isFreeOfCharge)
                {
                    NotifyStarted();
                    var itemDetailsRetriever = new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost);
                    var bookItem = itemDetailsRetriever.GetDetails(_catalogueId);

                    LogService.LogEvent(Tag, $"PurchaseBook bookItem.IsAlreadyBought == {bookItem.IsAlreadyBought}");

                    // Not yet owned, so the purchase runs through BookTransactionService and its
                    // result comes back as a broadcast.
                    if (!bookItem.IsAlreadyBought)
                    {
                        _unlimitedPurchaseReceiver = new UnlimitedPurchaseReceiver(this);

                        var filter = new IntentFilter("book_transaction_buy_completed");
                        filter.AddAction("book_transaction_login_request");
                        // Registered before Buy so a result broadcast that arrives early isn't
                        // missed.
                        RegisterReceiver(_unlimitedPurchaseReceiver, filter);

                        _unlimitedPurchaseCompletedEvent = new ManualResetEvent(false);

                        var transactionItem = new BookTransactionService.TransactionItem
                        {
                            DocumentId = bookItem.Id,
                            Version = bookItem.BookVersion,
                            Title = bookItem.Title
                        };
                        BookTransactionService.Buy(ApplicationContext, transactionItem, 0, false, false, true);

                        // Blocks until the receiver sees a buy result or a login request for this
                        // _catalogueId.
                        _unlimitedPurchaseCompletedEvent.WaitOne();
                        UnregisterReceiver(_unlimitedPurchaseReceiver);

                        LogService.LogEvent(Tag, "PurchaseBook waiting for sync end");
                        // Returns only after SyncManager's running sync ends; HandleIntent then
                        // looks for a local version.
                        SyncManager.Instance.WaitForSyncEnd();

                        LogService.LogEvent(Tag, $"PurchaseBook unlimitedPurchasePreparing={_unlimitedPurchasePreparing} succeed={_unlimitedPurchaseSucceed}");
                        // A preparing result counts as not ready even when it succeeded. For
                        // example, succeed=true and preparing=true returns false after a finished
                        // broadcast that carries preparing=true.
                        if (_unlimitedPurchasePreparing || !_unlimitedPurchaseSucceed)
                        {
                            NotifyFinished(_unlimitedPurchaseSucceed, _unlimitedPurchasePreparing);
                            return false;
                        }
                        return true;
                    }

                    var existsLacally = VersionInfo.getLatestVersion(_catalogueId) != null;
                    LogService.LogEvent(Tag, $"PurchaseBook existsLacally={existsLacally}");

                    if (existsLacally)
                    {
                        return true;
                    }

                    // Owned but not stored locally: starts a catalogue download through
                    // SyncManager and still returns true.
                    SyncManager.Instance.downloadFromCatalogue(bookItem, false, bookItem.Id, bookItem.BookVersion);
                    return true;
                }

                NotifyFinished(false);
                return false;
            }
            catch (Exception e)
            {
                LogService.LogEvent(Tag, $"PurchaseBook failed to purchase book: {e}");
                // The exception message is localized for the finished broadcast, and the method
                // then falls through to return false.
                NotifyFinished(false, false, Localize.GetExceptionMessage(e));
            }
            return false;
        }

        /// <summary>
        /// Passes purchase results from BookTransactionService to the waiting PurchaseBook through
        /// fields of the owning service.
        /// </summary>
        class UnlimitedPurchaseReceiver : ServiceBroadcastReceiver<BookDownloadService>
        {
            public UnlimitedPurchaseReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public UnlimitedPurchaseReceiver(BookDownloadService service) : base(service)
            {
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var catalogueId = intent.GetLongExtra(IdExtra, -1);

                if (Service != null)
                {
                    // Broadcasts for other books are ignored, so the wait continues.
                    if (catalogueId != Service._catalogueId)
                    {
                        return;
                    }

                    switch (intent.Action)
                    {
                        // A login request ends the purchase as failed; _unlimitedPurchasePreparing
                        // keeps its current value.
                        case "book_transaction_login_request":
                            Service._unlimitedPurchaseSucceed = false;
                            Service._unlimitedPurchaseCompletedEvent.Set();
                            return;
                        case "book_transaction_buy_completed":
                            var preparing = intent.GetBooleanExtra(PreparingExtra, false);
                            var succeed = intent.GetBooleanExtra(SucceedExtra, false);
                            Service._unlimitedPurchaseSucceed = succeed;
                            Service._unlimitedPurchasePreparing = preparing;
                            Service._unlimitedPurchaseCompletedEvent.Set();
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Downloads local version _id through LazyDownloadWorkflow, which reports back through
        /// UpdateDownloadProgress and SetDownloadEnded.
        /// </summary>
        void DownloadBook()
        {
            LogService.LogEvent(Tag, "DownloadBook started");
            var item = VersionInfo.getById(_id);

            LogService.LogEvent(Tag, $"DownloadBook versionInfo==null ? {item == null}");
            if (item == null)
            {
                NotifyFinished(false);
                return;
            }

            _title = item.DocumentName;
            // From here on, _catalogueId is the document id, which is the key DownloadBook put
            // into _processQueue and the key used for _booksQueue.
            _catalogueId = item.DocumentId;
            LogService.LogEvent(Tag, $"DownloadBook title={_title} docId={_catalogueId}");

            if (item.IsAudio)
            {
                // Audio versions aren't fetched here; they are reported as finished successfully
                // at once.
                SetDownloadEnded(item, ContentDownloadState.SUCCEED, null);
                return;
            }

            // Cleared so that only a message shown during this startDownload call counts.
            _downloadError = null;
            var status = LazyDownloadWorkflow.startDownload(item, this, false, this, false);
            // A false status with no message falls through to AddBookToQueue, the same as a
            // started download.
            if (!status && !string.IsNullOrEmpty(_downloadError))
            {
                NotifyFinished(false, false, _downloadError);
                return;
            }
            // Stays in _booksQueue until SetDownloadEnded removes it.
            AddBookToQueue();
        }

        /// <summary>
        /// Fetches the sample's catalogue details, then runs it through a DownloadHandler whose
        /// OnDownloadCompleted goes to DownloadCompleted; failures reach DownloadCompleted with
        /// their exception.
        /// </summary>
        void DownloadSample(DetailedItemNewResponse detailsItem)
        {
            try
            {
                LogService.LogEvent(Tag, "DownloadSample started");
                _catalogueId = detailsItem.Id;
                var itemDetailsRetriever = new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost);

                LogService.LogEvent(Tag, $"DownloadSample itemDetailsRetriever==null ? {itemDetailsRetriever == null}");
                // Looked up by the sample's own id and version, while the queues and broadcasts
                // use the parent item's Id.
                var sampleItem = itemDetailsRetriever.GetDetails(detailsItem.SampleId, detailsItem.SampleVersion, false, true);

                if (sampleItem == null)
                {
                    throw new Exception("sampleItem == null");
                }

                _catalogueId = detailsItem.Id;
                _id = detailsItem.Id;
                _title = detailsItem.Title;

                lock (_samplesQueue)
                {
                    _samplesQueue.Add(_id);
                }

                _downloadHandler = new DownloadHandler(sampleItem, true);
                _downloadHandler.OnDownloadCompleted += DownloadCompleted;
                _downloadHandler.Start(detailsItem);

                NotifyStarted();
            }
            catch (Exception e)
            {
                LogService.LogEvent(Tag, $"DownloadSample failed to download sample: {e}");
                // The id argument only reaches the log, because DownloadCompleted removes entries
                // by the _id field.
                DownloadCompleted(e, true, 0);
            }
        }

        /// <summary>
        /// Clears the queue entry for the finished kind, waits for sync after a success, then
        /// broadcasts the outcome and releases HandleIntent.
        /// </summary>
        void DownloadCompleted(Exception e, bool isSample, long id)
        {
            LogService.LogEvent(Tag, $"DownloadCompleted started isSample={isSample} id={id} e={e}");
            if (isSample)
            {
                lock (_samplesQueue)
                {
                    _samplesQueue.Remove(_id);
                }
            }
            else
            {
                RemoveBookFromQueue();
            }

            if (e == null)
            {
                SyncManager.Instance.WaitForSyncEnd();
            }

            NotifyFinished(e == null);
        }

        /// <summary>
        /// Sends FinishedAction as an ordered broadcast, which Android delivers to receivers one at
        /// a time by priority, and then releases HandleIntent's wait, so it has to be the last step
        /// of a download.
        /// </summary>
        private void NotifyFinished(bool succeed, bool preparing = false, string errMsg = null)
        {
            LogService.LogEvent(Tag, $"NotifyFinished succeed={succeed} preparing={preparing} errMsg={errMsg}");
            var intent = new Intent(FinishedAction);
            PutCommonExtras(intent);
            intent.PutExtra(PreparingExtra, preparing);
            intent.PutExtra(SucceedExtra, succeed);
            intent.PutExtra(ErrorExtra, errMsg);

            SendOrderedBroadcast(intent, null);
            _downloadCompletedEvent.Set();
        }

        private void NotifyStarted()
        {
            LogService.LogEvent(Tag, "NotifyStarted started");
            if (!_startAlreadyNotified)
            {
                _startAlreadyNotified = true;
                var intent = new Intent(StartedAction);
                PutCommonExtras(intent);
                SendBroadcast(intent);
            }
        }

        /// <summary>
        /// Every broadcast carries these values so receivers can match it to an item; _title may be
        /// null until DownloadBook or the sample details set it.
        /// </summary>
        void PutCommonExtras(Intent intent)
        {
            intent.PutExtra(IdExtra, _id);
            intent.PutExtra(CatalogueIdExtra, _catalogueId);
            intent.PutExtra(IsSampleExtra, _isSample);
            intent.PutExtra(IsUnlimitedExtra, _isUnlimited);
            intent.PutExtra(TitleExtra, _title);
        }

        /// <summary>
        /// Shows a determinate 0–100 bar once a progress value exists and an indeterminate bar
        /// before that. Priority is minimum except on the two devices flagged by
        /// DeviceHardwareUtils.
        /// </summary>
        Notification BuildNotification()
        {
            string title = _isSample ? StringResources.NotificationTitleDownloadingSample : StringResources.NotificationTitleDownloadingBook;

            var notification = NotificationHelper.CreateGeneralNotificationBuilder();
            notification.SetContentTitle(title);
            notification.SetContentText(_title);

            if (_lastProgress != null)
            {
                notification.SetProgress(100, _lastProgress.Value, false);
            }
            else
            {
                notification.SetProgress(0, 0, true);
            }

            notification.SetAutoCancel(false);

            if (!DeviceHardwareUtils.IsInkBookExplore && !DeviceHardwareUtils.IsInkBookCalypso)
            {
                notification.SetPriority(NotificationCompat.PriorityMin);
            }
            return notification.Build();
        }

        void UpdateNotification()
        {
            var notify = BuildNotification();
            if (notify == null)
            {
                return;
            }

            NotificationHelper.Manager.Notify(NotificationId, notify);
        }

        public void UpdateHint(VersionInfo ver)
        {
        }

        /// <summary>
        /// Throttles broadcasts and notification updates: a changed value passes only if 500 ms
        /// have passed since the last one, and 100 always passes. For example, 10 at 0 ms passes,
        /// 12 at 200 ms is dropped, 15 at 600 ms passes, and 100 at 650 ms passes.
        /// </summary>
        public void UpdateDownloadProgress(int progress, bool cancelled)
        {
            if ((progress != _lastProgress && ((DateTime.Now - _lastProgressUpdate).TotalMilliseconds >= 500)) || (progress == 100))
            {
                _lastProgress = progress;
                _lastProgressUpdate = DateTime.Now;
                UpdateNotification();

                var intent = new Intent(ProgressAction);
                PutCommonExtras(intent);
                intent.PutExtra(ProgressExtra, progress);
                SendBroadcast(intent);
            }
        }

        public void SetDownloadStarted()
        {
            LogService.LogEvent(Tag, "SetDownloadStarted started");
            NotifyStarted();
        }

        /// <summary>
        /// End callback from LazyDownloadWorkflow, also called directly for audio; it clears
        /// _booksQueue and sends the finished broadcast.
        /// </summary>
        public void SetDownloadEnded(VersionInfo ver, ContentDownloadState state, Exception e)
        {
            LogService.LogEvent(Tag, $"SetDownloadEnded started ver.Id={ver.Id} state={state.ToString()} e={e}");
            // For non-sample EPUBs, the reading position and presentation mode are updated through
            // ISynchrobooksService before the result goes out.
            if (ver.IsEpub && !ver.IsSample)
            {
                IoCContainer.Instance.Resolve<ISynchrobooksService>().
                    UpdateToLatestPositionAndPresentationMode(ver.Id, false);
            }

            RemoveBookFromQueue();

            var succeed = state == ContentDownloadState.SUCCEED;

            // ObjectDisposedException is treated as no error.
            if (e is ObjectDisposedException)
            {
                e = null;
            }

            string exceptionMessage = null;

            // A message is kept only when localization returns text other than e.Message.
            if (e != null)
            {
                var errorMsg = Localize.GetExceptionMessage(e);
                if (errorMsg != e.Message)
                {
                    exceptionMessage = errorMsg;
                }
            }

            // A success always carries a null errMsg, even when an exception is present.
            NotifyFinished(succeed, false, (succeed && e != null) ? null : exceptionMessage);
        }

        public void SetDownloadEnqueued()
        {
        }

        /// <summary>
        /// Stores workflow messages instead of showing them; DownloadBook reads them after
        /// startDownload returns.
        /// </summary>
        public void ShowMessage(string m)
        {
            _downloadError = m;
        }

        /// <summary>
        /// The service can't show prompts, so these interactive callbacks throw
        /// NotSupportedException.
        /// </summary>
        public bool AskDownloadStart(VersionInfo ver)
        {
            throw new NotSupportedException();
        }

        public bool AskDownloadCancel(VersionInfo ver)
        {
            throw new NotSupportedException();
        }

        public bool SelectContentType(VersionInfo ver, out ContentType type)
        {
            throw new NotSupportedException();
        }
    }
}
