/*
 * Android started service that keeps the app in the foreground while publication or sample
 * downloads run, and shows a notification for each item. Static helpers start it with an intent
 * whose action names a step and whose extra carries an item id. OnStartCommand turns that intent
 * into a ServiceAction, and HandleAction dispatches each action by name. Begin actions go
 * foreground if needed, post an indeterminate notification keyed by the item's remote id and, for
 * ebooks, watch its DownloadProgress with throttled updates. Finish actions cancel the
 * notification and drop the watcher. When both download queues are empty, after the queue-empty
 * streams stay quiet for two seconds or after a cancel, the service stops the foreground state and
 * stops itself. The foreground flag is shared and guarded by lock (Sync).
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Background;
using Ralmetra.Droid.Notifications;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Db.Samples;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Download.Sample;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Errors;
using Newtonsoft.Json;
using Optional;
using Optional.Linq;
using Realms;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Droid.Download
{
    [Service(Name = "ralmetra.services.DownloadService")]
    public class DownloadService : AppIniterAwareService
    {
        /// <summary>
        /// Each action name serves as both the intent action string and a HandleAction case label,
        /// while PublicationId and SampleId are the Bundle extra keys.
        /// </summary>
        private const string DownloadStart = nameof(DownloadStart);
        private const string PublicationDownloadBegin = nameof(PublicationDownloadBegin);
        private const string PublicationDownloadFinish = nameof(PublicationDownloadFinish);
        private const string PublicationDownloadCancel = nameof(PublicationDownloadCancel);
        private const string SampleDownloadBegin = nameof(SampleDownloadBegin);
        private const string SampleDownloadFinish = nameof(SampleDownloadFinish);
        private const string PublicationId = nameof(PublicationId);
        private const string SampleId = nameof(SampleId);
        private const string NotificationGroup = "DownloadGroup";
        /// <summary>
        /// Milliseconds: repeated progress updates for the same notification that arrive within
        /// this window are dropped by UpdateProgress.
        /// </summary>
        private const int LastProgressUpdateThreshold = 500;

        private static string Tag { get { return typeof(DownloadService).ToString(); } }

        /// <summary>
        /// Set by OnDownloadStarted after it takes ownership of the foreground state, and cleared
        /// by TurnOff or by a failed start; every read and write shown happens inside lock (Sync).
        /// </summary>
        private volatile bool _isForeground;
        private INotificationHelper _notificationHelper;
        private IRealmFactory _realmFactory;
        private IPublicationDownloadService _publicationDownloadService;
        private ISampleDownloadService _sampleDownloadService;

        /// <summary>
        /// Each static helper builds an explicit intent for this service; starting an already
        /// running service just delivers another OnStartCommand.
        /// </summary>
        public static void DownloadStarted(Context context)
        {
            Tag.LogTrace("DownloadStarted");
            var intent = new Intent(context, typeof(DownloadService));
            intent.SetAction(DownloadStart);
            context.StartService(intent);
        }

        /// <summary>
        /// The Guid travels as a string extra, and OnStartCommand parses it back.
        /// </summary>
        public static void PublicationDownloadStart(Context context, Guid localId)
        {
            Tag.LogTrace($"{nameof(PublicationDownloadStart)} {nameof(localId)}={localId}");
            var intent = new Intent(context, typeof(DownloadService));
            intent.SetAction(PublicationDownloadBegin);

            var extras = new Bundle();
            extras.PutString(PublicationId, localId.ToString());
            intent.PutExtras(extras);

            context.StartService(intent);
        }

        public static void PublicationDownloadEnd(Context context, Guid localId)
        {
            Tag.LogTrace($"{nameof(PublicationDownloadEnd)} {nameof(localId)}={localId}");
            var intent = new Intent(context, typeof(DownloadService));
            intent.SetAction(PublicationDownloadFinish);

            var extras = new Bundle();
            extras.PutString(PublicationId, localId.ToString());
            intent.PutExtras(extras);

            context.StartService(intent);
        }

        /// <summary>
        /// Samples use the SampleId key, which OnStartCommand reads only when the PublicationId
        /// extra is missing or does not parse to a non-empty Guid.
        /// </summary>
        public static void SampleDownloadStart(Context context, Guid localId)
        {
            Tag.LogTrace($"{nameof(SampleDownloadStart)} {nameof(localId)}={localId}");
            var intent = new Intent(context, typeof(DownloadService));
            intent.SetAction(SampleDownloadBegin);

            var extras = new Bundle();
            extras.PutString(SampleId, localId.ToString());
            intent.PutExtras(extras);

            context.StartService(intent);
        }

        public static void SampleDownloadEnd(Context context, Guid localId)
        {
            Tag.LogTrace($"{nameof(SampleDownloadEnd)} {nameof(localId)}={localId}");
            var intent = new Intent(context, typeof(DownloadService));
            intent.SetAction(SampleDownloadFinish);

            var extras = new Bundle();
            extras.PutString(SampleId, localId.ToString());
            intent.PutExtras(extras);

            context.StartService(intent);
        }

        /// <summary>
        /// Carries no id, and HandleAction maps it to TryTurnOff, which stops only if both queues
        /// are empty.
        /// </summary>
        public static void PublicationDownloadCancelled(Context context)
        {
            Tag.LogTrace("PublicationDownloadCancelled");
            var intent = new Intent(context, typeof(DownloadService));
            intent.SetAction(PublicationDownloadCancel);
            context.StartService(intent);
        }

        #region Instance

        /// <summary>
        /// Maps a remote id to that item's progress subscription, so each id has at most one.
        /// Publications and samples share this key space.
        /// </summary>
        private readonly IDictionary<long, IDisposable> _publicationsSubscriptions = new ConcurrentDictionary<long, IDisposable>();
        /// <summary>
        /// Holds the queue-empty subscription; assigning a new Disposable disposes the previous
        /// one.
        /// </summary>
        private readonly SerialDisposable _queueEmptyDisposable = new SerialDisposable();

        /// <summary>
        /// Together with _lastUpdatedId, records the time and notification id of the last progress
        /// notification posted, which UpdateProgress uses for throttling.
        /// </summary>
        private Option<DateTimeOffset> _lastProgressUpdate = Option.None<DateTimeOffset>();
        private Option<int> _lastUpdatedId = Option.None<int>();

        public DownloadService(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public DownloadService()
        {
        }

        /// <summary>
        /// Id of the foreground summary notification; an item notification whose id equals it is
        /// also flagged as the group summary.
        /// </summary>
        protected override int NotificationId => 4;

        /// <summary>
        /// Returning null makes this a started-only service that clients cannot bind to.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        protected override void ResolveDependencies()
        {
            _notificationHelper = IoCContainer.Instance.Resolve<INotificationHelper>();

            _realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();

            _publicationDownloadService = IoCContainer.Instance.Resolve<IPublicationDownloadService>();
            _sampleDownloadService = IoCContainer.Instance.Resolve<ISampleDownloadService>();
        }

        protected override void HandleAction(ServiceAction serviceAction)
        {
            var action = serviceAction.Action;
            this.LogDebug($"HandleAction {action}");

            switch (action)
            {
                case DownloadStart:
                    OnDownloadStarted();
                    break;
                case PublicationDownloadBegin:
                    // When the intent carried no usable id, DocumentId is None and the action is
                    // silently ignored.
                    serviceAction.DocumentId.MatchSome(OnPublicationDownloadBegin);
                    break;
                case PublicationDownloadFinish:
                    serviceAction.DocumentId.MatchSome(OnPublicationDownloadFinish);
                    break;
                case SampleDownloadBegin:
                    serviceAction.DocumentId.MatchSome(OnSampleDownloadBegin);
                    break;
                case SampleDownloadFinish:
                    serviceAction.DocumentId.MatchSome(OnSampleDownloadFinish);
                    break;
                case PublicationDownloadCancel:
                    TryTurnOff();
                    break;
                default:
                    throw new InvalidOperationException("Unknown intent action: " + action);
            }
        }

        public override void OnDestroy()
        {
            // Disposing the queue-empty subscription first means the throttled stream can no
            // longer call TryTurnOff once teardown begins.
            _queueEmptyDisposable.Disposable = Disposable.Empty;
            this.LogDebug("OnDestroy");
            base.OnDestroy();

            // Disposing every progress subscription stops notification updates for downloads still
            // in flight.
            foreach (var disposable in _publicationsSubscriptions.Values)
            {
                disposable.Dispose();
            }

            _publicationsSubscriptions.Clear();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            this.LogTrace($"OnStartCommand action: {intent.SomeNotNull().Map(x => x.Action).ValueOr(string.Empty)}");

            intent.SomeNotNull().Where(x => !string.IsNullOrEmpty(x.Action)).MatchSome(startIntent =>
            {
                // TryParse leaves Guid.Empty when the extra is missing or malformed. For example,
                // a cancel intent has no extras, so both parses give Empty and the action gets
                // None.
                Guid.TryParse(startIntent.GetStringExtra(PublicationId), out var publicationId);

                if (publicationId == Guid.Empty)
                {
                    Guid.TryParse(startIntent.GetStringExtra(SampleId), out publicationId);
                }

                PublishActionRequest(new ServiceAction(startIntent.Action, publicationId.SomeWhen(id => id != Guid.Empty)));
            });
            // NotSticky tells the system not to recreate the service after killing it; the null
            // check above still guards a null intent.
            return StartCommandResult.NotSticky;
        }

        private void OnPublicationDownloadFinish(Guid localId)
        {
            this.LogDebug($"{nameof(OnPublicationDownloadFinish)} {nameof(localId)}={localId}");
            this.WithRealm(HandlePublicationDownloadFinish, localId);
        }

        private void HandlePublicationDownloadFinish(Realm realm, Guid id)
        {
            _realmFactory.UseRepository<IPublicationRepository>(realm, repo =>
            {
                repo.GetPublicationById(id).MatchSome(publication =>
                {
                    // The remote id, cast to int, is the notification id, so begin, progress and
                    // finish for one item all address the same notification.
                    _notificationHelper.Cancel((int)publication.RemoteId);
                    RemovePublicationSubscription(publication.RemoteId);
                });
            });
        }

        private void OnPublicationDownloadBegin(Guid localId)
        {
            this.LogDebug($"{nameof(OnPublicationDownloadBegin)} {nameof(localId)}={localId}");

            // Holding Sync makes the foreground check and start atomic against other begin
            // actions; OnDownloadStarted takes the same lock again, which Monitor allows because
            // it is reentrant.
            lock (Sync)
            {
                if (!_isForeground)
                {
                    OnDownloadStarted();
                }

                this.WithRealm(HandlePublicationDownloadBegin, localId);
            }
        }

        private void HandlePublicationDownloadBegin(Realm realm, Guid localId)
        {
            _realmFactory.UseRepository<IPublicationRepository>(realm, repo =>
            {
                repo.GetPublicationById(localId).MatchSome(publication =>
                {
                    // Posts an indeterminate bar first, and non-ebook items keep it until the
                    // finish action cancels it.
                    UpdateDownloadNotification((int)publication.RemoteId, publication.Title, Option.None<int>());

                    if (!publication.IsEbook)
                    {
                        return;
                    }

                    // Replacing the entry disposes any earlier watcher for this remote id, so
                    // repeated begin actions do not stack observers.
                    ReplacePublicationSubscription(publication.RemoteId, () =>
                    {
                        // pushNow makes the notification show the current progress at once
                        // instead of waiting for the first change.
                        return publication.ObserveForChange(x => x.DownloadProgress, pushNow: true)
                            .Subscribe(_ =>
                            {
                                UpdateProgress((int)publication.RemoteId, publication.Title, publication.DownloadProgress);
                            });
                    });
                });
            });
        }

        private void UpdateDownloadNotification(int notificationId, string title, Option<int> progressOrNone)
        {
            // Each call rebuilds the whole notification, and Notify with the same id replaces the
            // one already shown.
            var largeIcon = BitmapFactory.DecodeResource(Resources, Resource.Mipmap.ic_launcher_with_background);
            var notificationBuilder = _notificationHelper.CreateGeneralNotificationBuilder();

            notificationBuilder.SetLargeIcon(largeIcon);
            notificationBuilder.SetAutoCancel(false);
            notificationBuilder.SetPriority(NotificationCompat.PriorityMin);

            notificationBuilder.SetGroup(NotificationGroup);
            notificationBuilder.SetContentTitle(string.Format(StringResources.DownloadingBookTitle, title));

            // Only an item whose remote id happens to equal NotificationId becomes the group
            // summary; all others join the group as children.
            if (notificationId == NotificationId)
            {
                notificationBuilder.SetGroupSummary(true);
            }

            // Some(p) draws a determinate bar out of 100, so 42 shows 42/100; None draws an
            // indeterminate bar.
            progressOrNone.Match(p => notificationBuilder.SetProgress(100, p, false), () => notificationBuilder.SetProgress(0, 0, true));

            var notification = notificationBuilder.Build();
            _notificationHelper.Notify(notificationId, notification);
        }

        private void OnSampleDownloadBegin(Guid localId)
        {
            this.LogDebug($"{nameof(OnSampleDownloadBegin)} {nameof(localId)}={localId}");

            lock (Sync)
            {
                if (!_isForeground)
                {
                    OnDownloadStarted();
                }

                this.WithRealm(HandleSampleDownloadBegin, localId);
            }
        }

        private void HandleSampleDownloadBegin(Realm realm, Guid localId)
        {
            _realmFactory.UseRepository<ISampleRepository>(realm, repo =>
            {
                repo.GetSampleByLocalId(localId).MatchSome(sample =>
                {
                    UpdateDownloadNotification((int)sample.RemoteId, sample.Title, Option.None<int>());

                    if (!sample.IsEbook)
                    {
                        return;
                    }

                    // Samples reuse the publication subscription map, keyed by the sample's remote
                    // id.
                    ReplacePublicationSubscription(sample.RemoteId, () =>
                    {
                        return sample.ObserveForChange(x => x.DownloadProgress, pushNow: true)
                            .Subscribe(progress =>
                            {
                                UpdateProgress((int)sample.RemoteId, sample.Title, sample.DownloadProgress);
                            });
                    });
                });
            });
        }

        private void OnSampleDownloadFinish(Guid localId)
        {
            this.LogDebug($"{nameof(OnSampleDownloadFinish)} {nameof(localId)}={localId}");
            this.WithRealm(HandleSampleDownloadFinish, localId);
        }

        private void HandleSampleDownloadFinish(Realm realm, Guid localId)
        {
            _realmFactory.UseRepository<ISampleRepository>(realm, repo =>
            {
                repo.GetSampleByLocalId(localId).MatchSome(sample =>
                {
                    _notificationHelper.Cancel((int)sample.RemoteId);
                    RemovePublicationSubscription(sample.RemoteId);
                });
            });
        }

        /// <summary>
        /// Throttles per notification: an id different from the last one posted always posts, while
        /// the same id posts only after more than 500 ms. For example, updates for id 7 at 0, 200
        /// and 600 ms post at 0 and 600, because the skipped update at 200 does not move the
        /// timestamp. Only the last id is tracked, so two downloads that alternate both post on
        /// every update.
        /// </summary>
        private void UpdateProgress(int notificationId, string title, int downloadProgress)
        {
            // -1 stands for no update yet, so the first update always takes the posting branch.
            var processing = _lastUpdatedId.ValueOr(-1);
            if (processing != notificationId)
            {
                UpdateProgressNotification(notificationId, title, downloadProgress);
            }
            else
            {
                _lastProgressUpdate.Match(
                    (lastUpdate) =>
                    {
                        if (DateTimeOffset.Now.Subtract(lastUpdate).TotalMilliseconds > LastProgressUpdateThreshold)
                        {
                            UpdateProgressNotification(notificationId, title, downloadProgress);
                        }
                    },
                    () =>
                    {
                        UpdateProgressNotification(notificationId, title, downloadProgress);
                    });
            }
        }

        private void UpdateProgressNotification(int notificationId, string title, int downloadProgress)
        {
            UpdateDownloadNotification(notificationId, title, downloadProgress.Some());
            // The timestamp and id change only when a notification is actually posted, which is
            // why skipped updates do not extend the window.
            _lastProgressUpdate = DateTimeOffset.Now.Some();
            _lastUpdatedId = notificationId.Some();
        }

        /// <summary>
        /// Only the first caller switches _isForeground on under the lock, and later calls return
        /// at once. If setup throws, the flag is reset so the next begin action tries again.
        /// </summary>
        private void OnDownloadStarted()
        {
            this.LogTrace("OnDownloadStarted");

            lock (Sync)
            {
                if (_isForeground)
                {
                    return;
                }

                _isForeground = true;
            }

            try
            {
                var largeIcon = BitmapFactory.DecodeResource(Resources, Resource.Mipmap.ic_launcher_with_background);
                var notificationBuilder = _notificationHelper.CreateGeneralNotificationBuilder();
                notificationBuilder.SetLargeIcon(largeIcon);
                notificationBuilder.SetContentTitle(StringResources.DownloadingBook);
                notificationBuilder.SetAutoCancel(false);
                notificationBuilder.SetPriority(NotificationCompat.PriorityMin);

                notificationBuilder.SetGroup(NotificationGroup);
                notificationBuilder.SetGroupSummary(true);

                var notification = notificationBuilder.Build();
                // Promotes the service with the summary notification, and item notifications join
                // it through NotificationGroup.
                StartForeground(NotificationId, notification);

                // Merges both queue-empty streams. Throttle emits only after two seconds without a
                // new signal, so a queue that empties briefly between items does not stop the
                // service, and TryTurnOff then rechecks both queues on the UI thread.
                _queueEmptyDisposable.Disposable = Observable.Merge(
                        _publicationDownloadService.DownloadQueueEmptyStream,
                        _sampleDownloadService.DownloadQueueEmptyStream)
                    .Throttle(TimeSpan.FromSeconds(2))
                    .ObserveOnUI()
                    .Subscribe(_ =>
                    {
                        TryTurnOff();
                    });
            }
            catch (Exception e)
            {
                this.LogError("OnDownloadStarted exception", e);
                lock (Sync)
                {
                    _isForeground = false;
                }
            }
        }

        /// <summary>
        /// Keeps the service running while either queue still holds an item, so an empty signal or
        /// a cancel alone never stops an active download.
        /// </summary>
        private void TryTurnOff()
        {
            if (_publicationDownloadService.DownloadQueue.Any())
            {
                return;
            }

            if (_sampleDownloadService.DownloadQueue.Any())
            {
                return;
            }

            TurnOff();
        }

        /// <summary>
        /// StopForeground(true) also removes the summary notification. The flag is cleared even
        /// when the service was not in the foreground, and StopSelf then ends the service, whose
        /// OnDestroy disposes the remaining subscriptions.
        /// </summary>
        private void TurnOff()
        {
            this.LogDebug("TurnOff");

            lock (Sync)
            {
                if (_isForeground)
                {
                    StopForeground(true);
                }

                _isForeground = false;
            }

            StopSelf();
        }

        /// <summary>
        /// Does nothing when no subscription exists for the id.
        /// </summary>
        private void RemovePublicationSubscription(long remoteId)
        {
            if (_publicationsSubscriptions.Remove(remoteId, out var disposable))
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Add throws on a duplicate key, so the old entry is removed first. The new subscription
        /// is created and stored before the old one is disposed, and with pushNow it posts the
        /// current progress immediately.
        /// </summary>
        private void ReplacePublicationSubscription(long remoteId, Func<IDisposable> subscriptionFactory)
        {
            if (subscriptionFactory == null)
            {
                throw new ArgumentNullException(nameof(subscriptionFactory));
            }

            if (_publicationsSubscriptions.Remove(remoteId, out var disposable))
            {
                _publicationsSubscriptions.Add(remoteId, subscriptionFactory.Invoke());
                disposable.Dispose();
            }
            else
            {
                _publicationsSubscriptions.Add(remoteId, subscriptionFactory.Invoke());
            }
        }

        #endregion
    }
}
