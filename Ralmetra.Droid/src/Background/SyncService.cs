/*
 * Runs an Android started service that turns sync intents into queued sync requests and works
 * through them one at a time while holding a foreground notification. The static Sync packs a
 * request into intent extras; OnStartCommand promotes the service to the foreground, rebuilds the
 * request, enqueues it and signals a subject whose subscriber waits for app initialization and
 * then drains the queue. The queue, the running and foreground flags (checked and set under one
 * lock) and an AutoResetEvent that serializes foreground start and stop are shared between the
 * intent thread and the drain loop. Each request is retried with delays that depend on the error
 * kind. Once the queue is empty the service leaves the foreground and stops itself, unless an
 * intent is being handled at that moment.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Notifications;
using Ralmetra.Droid.Native;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Background
{
    /// <summary>
    /// Fixes the Android component name of the service instead of a generated one.
    /// </summary>
    [Service(Name = "ralmetra.services.SyncService")]
    public class SyncService : Service
    {
        /// <summary>
        /// The retry loop counts from this value down to 0 inclusive, so a request gets up to six
        /// attempts.
        /// </summary>
        private const int SyncRequestNumberOfTries = 5;
        /// <summary>
        /// A no-network result caps the remaining count at this value; if the network is down from
        /// the start: attempt at 5, decrement to 4, cap to 2, then attempts at 2, 1 and 0, four
        /// attempts in all.
        /// </summary>
        private const int NoNetworkNumberOfTries = 2;

        private static readonly TimeSpan RepeatableErrorDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan NoNetworkErrorDelay = TimeSpan.FromSeconds(3);

        private const string NotificationGroup = "Sync_Group";
        private const string RequestedSyncType = "Sync_type";
        private const string RequestLocalId = "Local_Id";
        private const string RequestId = "Request_Id";

        /// <summary>
        /// Used only by the static Sync, which has no instance to log with.
        /// </summary>
        private static string Tag => typeof(SyncService).ToString();
        /// <summary>
        /// Every foreground start uses this same id, so repeated runs reuse one notification slot.
        /// </summary>
        private static int NotificationId => 5;

        /// <summary>
        /// Guards the check-and-set of _isRunning and _isForeground so two threads cannot both
        /// claim a run or the foreground.
        /// </summary>
        private readonly object _sync = new object();

        private readonly ConcurrentQueue<SyncRequest> _syncRequestQueue = new ConcurrentQueue<SyncRequest>();
        /// <summary>
        /// Emits once per enqueue; each emission starts a drain attempt, and the extra ones return
        /// at once while a drain is running.
        /// </summary>
        private readonly ISubject<Unit> _itemAddedToSyncQueueStream = new Subject<Unit>();
        /// <summary>
        /// Starts signalled and is used as a mutex: WaitOne takes it and each finally gives it back
        /// with Set, so foreground start and stop never overlap.
        /// </summary>
        private readonly AutoResetEvent _foregroundStateSync = new AutoResetEvent(true);

        private volatile bool _isForeground;
        private volatile bool _isRunning;
        private volatile bool _isHandlingIntent;
        private volatile bool _isInitialized;
        private INotificationHelper _notificationHelper;

        /// <summary>
        /// The extras written here are read back by HandleIntent; the local id is added only when
        /// present and the request id travels as a string.
        /// </summary>
        public static void Sync(Context context, SyncRequest syncRequest)
        {
            Tag.LogTrace("Sync started");

            var syncIntent = new Intent(context, typeof(SyncService));
            syncIntent.PutExtra(RequestedSyncType, (int) syncRequest.SyncType);
            syncRequest.LocalId.MatchSome(localId => syncIntent.PutExtra(RequestLocalId, localId.ToString()));
            syncIntent.PutExtra(RequestId, syncRequest.RequestId.ToString());
            context.StartService(syncIntent);
        }

        public SyncService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public SyncService() { }

        public override IBinder OnBind(Intent intent)
        {
            // Start-only service: returning null means no client can bind.
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            DroidContainerIniter.InitContainer();
            // The body runs only when the container instance exists; otherwise _isInitialized
            // stays false and every start command is dropped.
            IoCContainer.Instance.SomeNotNull().MatchSome(_ =>
            {
                Init();

                // The queue is handled once the app is initialized: a scheduled sync starts the
                // process without its UI, as it starts the other services.
                var appInitialized = IoCContainer.Instance.Resolve<IAppIniter>().Init().RunInTask().ToTask();
                // Each drain awaits the app-init task first; once that task has completed, later
                // awaits return at once.
                _itemAddedToSyncQueueStream.ObserveOnTask()
                    .Subscribe(async _ => { await appInitialized; await HandleSyncQueue(); });
                // Set last so start commands are accepted only after the subscription exists.
                _isInitialized = true;
            });
        }

        private void Init()
        {
            this.LogDebug("Init - resolving dependencies from container");

            _notificationHelper = IoCContainer.Instance.Resolve<INotificationHelper>();

            this.LogDebug("Init finished");
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            if (!_isInitialized)
            {
                // Not sticky, so the system does not restart the service just to redeliver this
                // dropped intent.
                return StartCommandResult.NotSticky;
            }

            this.LogTrace($"OnStartCommand action: {intent.SomeNotNull().Map(x => x.Action).ValueOr(string.Empty)}");

            try
            {
                // While this is true, StopForeground from a finishing drain does nothing, so the
                // service is not stopped under a request that is still being enqueued.
                _isHandlingIntent = true;

                // If promotion fails, the intent is not enqueued and the request is lost.
                if (StartForeground())
                {
                    HandleIntent(intent);
                }
            }
            finally
            {
                _isHandlingIntent = false;
            }

            // A run that ended while the intent was handled left the foreground to this start command.
            if (!_isRunning && _syncRequestQueue.IsEmpty)
            {
                StopForeground();
            }
            return StartCommandResult.NotSticky;
        }

        private async Task HandleSyncQueue()
        {
            lock (_sync)
            {
                // A drain is already running; it will pick up the new item from the shared queue.
                if (_isRunning)
                {
                    return;
                }

                _isRunning = true;
            }

            while (true)
            {
                this.LogDebug("HandleSyncQueue");
                if (!_syncRequestQueue.TryDequeue(out var syncRequest))
                {
                    // Cleared under the lock so a request enqueued after this point starts its own
                    // drain through the subject.
                    lock (_sync)
                    {
                        _isRunning = false;
                    }

                    break;
                }

                this.LogDebug($"HandleSyncQueue syncRequest:{syncRequest}");

                await HandleSyncRequest(syncRequest);
            }

            // Reached only by the run that emptied the queue; returns early if an intent is being
            // handled at the same time.
            StopForeground();
        }

        private async Task HandleSyncRequest(SyncRequest syncRequest)
        {
            try
            {
                var syncManager = IoCContainer.Instance.Resolve<ISyncManager>();
                for (var i = SyncRequestNumberOfTries; i >= 0;)
                {
                    // Waits until the sync manager reports it is idle before starting the next
                    // attempt.
                    await syncManager.IsSynchronizing.Where(isSynchronizing => !isSynchronizing)
                        .FirstAsync();

                    var syncResult = await syncManager.Synchronize(syncRequest);
                    var synchronizationError = syncResult.GetError();

                    // A wrong password is not retried, and the referral sync is skipped.
                    if (IsWrongPasswordError(synchronizationError))
                    {
                        break;
                    }

                    i--;
                    // "Already in progress" and general errors are retried after a short pause.
                    if (IsRepeatableError(synchronizationError))
                    {
                        await Task.Delay(RepeatableErrorDelay);
                    }
                    else if (IsNoNetworkError(synchronizationError))
                    {
                        i = Math.Min(i, NoNetworkNumberOfTries);
                        await Task.Delay(NoNetworkErrorDelay);
                    }
                    else
                    {
                        //Attempt to sync referral url
                        var referralUrlManager = IoCContainer.Instance.Resolve<IReferralUrlManager>();
                        // Reached when the result has no error or an error none of the checks
                        // match; there is no retry then, while running out of retries skips this
                        // call.
                        referralUrlManager.Sync();

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Swallowed so one failing request does not end the drain loop; the next request
                // is still taken.
                this.LogWarning("HandleSyncRequest", e);
            }
        }

        private static bool IsWrongPasswordError(Option<SynchronizationError> synchronizationError)
        {
            // An empty option, meaning success, yields false here and in the two checks below.
            return synchronizationError.Map(error => error.IsWrongPasswordError).ValueOr(false);
        }

        private static bool IsRepeatableError(Option<SynchronizationError> synchronizationError)
        {
            return synchronizationError.Map(error => error.IsAlreadyInProgressError || error.IsGeneralError).ValueOr(false);
        }

        private static bool IsNoNetworkError(Option<SynchronizationError> synchronizationError)
        {
            return synchronizationError.Map(error => error.IsNoNetworkError).ValueOr(false);
        }

        private void HandleIntent(Intent intent)
        {
            // A missing extra reads as 0; a value that matches no case makes EnqueueSync throw out
            // of OnStartCommand after its finally has cleared _isHandlingIntent.
            var requestedSyncType = (SyncType) intent.GetIntExtra(RequestedSyncType, 0);
            var requestedLocalId = intent.GetStringExtra(RequestLocalId);
            // A missing or malformed id leaves requestId as Guid.Empty.
            Guid.TryParse(intent.GetStringExtra(RequestId), out var requestId);
            EnqueueSync(requestedSyncType, requestedLocalId, requestId);
        }

        private void EnqueueSync(SyncType requestedSyncType, string requestedLocalId, Guid requestId)
        {
            switch (requestedSyncType)
            {
                case SyncType.All:
                    _syncRequestQueue.Enqueue(SyncRequest.SyncAllRequest(requestId));
                    break;
                case SyncType.ShelvesAndTrash:
                    _syncRequestQueue.Enqueue(SyncRequest.SyncShelvesAndTrashRequest(requestId));
                    break;
                case SyncType.Ratings:
                    _syncRequestQueue.Enqueue(SyncRequest.SyncRatingsRequest(requestId));
                    break;
                case SyncType.PublicationsMeta:
                    _syncRequestQueue.Enqueue(SyncRequest.SyncMetaRequest(requestId));
                    break;
                case SyncType.TextFragments:
                    // Without a parsable local id nothing is enqueued, but the subject below still
                    // fires and a drain finds nothing new.
                    if (Guid.TryParse(requestedLocalId, out var localId))
                    {
                        _syncRequestQueue.Enqueue(SyncRequest.SyncTextFragmentsRequest(localId, requestId));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestedSyncType));
            }

            // Signalled after the enqueue so the drain it triggers can see the item.
            _itemAddedToSyncQueueStream.OnNext(Unit.Default);
        }

        private bool StartForeground()
        {
            this.LogDebug("StartForeground");

            try
            {
                _foregroundStateSync.WaitOne();

                lock (_sync)
                {
                    // Already in the foreground: no new notification is built.
                    if (_isForeground)
                    {
                        return true;
                    }

                    _isForeground = true;
                }

                try
                {
                    var icon = BitmapFactory.DecodeResource(Resources, Resource.Mipmap.notification);

                    var builder = _notificationHelper.CreateGeneralNotificationBuilder();
                    builder.SetContentTitle(StringResources.NotificationTitleSynchronizingData);
                    builder.SetLargeIcon(icon);
                    builder.SetGroup(NotificationGroup);
                    // Zero max with the indeterminate flag shows an endless progress bar rather
                    // than a percentage.
                    builder.SetProgress(0, 0, true);
                    builder.SetAutoCancel(false);
                    builder.SetPriority(NotificationCompat.PriorityMin);
                    builder.SetGroupSummary(true);

                    var notification = builder.Build();

                    StartForeground(NotificationId, notification);

                    return true;
                }
                catch (Exception e)
                {
                    this.LogError("StartForeground exception", e);

                    lock (_sync)
                    {
                        // Reset so the next start command tries the promotion again.
                        _isForeground = false;
                    }

                    return false;
                }
            }
            finally
            {
                _foregroundStateSync.Set();
            }
        }

        private void StopForeground()
        {
            try
            {
                _foregroundStateSync.WaitOne();
                // Skipped here because OnStartCommand checks the queue and running state again
                // after clearing this flag and stops the foreground itself.
                if (_isHandlingIntent)
                {
                    return;
                }
                lock (_sync)
                {
                    if (_isForeground)
                    {
                        // Passing true also removes the notification.
                        StopForeground(true);
                    }

                    _isForeground = false;
                }

                // Runs even when the service was not in the foreground, ending it once no run and
                // no intent remain.
                StopSelf();
            }
            finally
            {
                _foregroundStateSync.Set();
            }
        }
    }
}
