/*
 * Runs an Android service that mirrors the shared playback service into a media session, a
 * playback notification and the service's foreground status. Start intents and media-button key
 * events are turned into one set of action strings. HandleAction either drives the session's
 * transport controls, which reach MesiaSessionCallback and then the playback service, or starts
 * and stops observation directly. StartObserve follows playback state. While playing, the service
 * is put in the foreground with cover art. When paused, it leaves the foreground, keeps the
 * notification and runs a 30-second timer that stops playback if nothing resumed. OnCreate builds
 * the session that every later step uses, and OnDestroy tears it down after disposing all
 * subscriptions.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Android.Annotation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android.Util;
using Android.Views;

using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;

using ReactiveUI;

using Square.Picasso;

using AudioManager = Android.Media.AudioManager;
using Session = Android.Support.V4.Media.Session;
using Notification = Android.App.Notification;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Android.AudioPlayer.Services
{
    /// <summary>
    /// Exported = false means other apps cannot start the service directly. The intent filter still
    /// lets it receive media-button broadcasts.
    /// </summary>
    [Service(
        Name = "ralmetra.android.audioplayer.services.AudioService",
        Enabled = true,
        Exported = false)]
    [IntentFilter(new[] { Intent.ActionMediaButton })]
    public class AudioService : Service
    {
        // Every user command ends up at this service, either directly or through the session's
        // transport controls and MesiaSessionCallback.
        private readonly IRalmetraPlaybackService _playbackService;
        private readonly IScheduleProvider _schedulerProvider;
        private readonly INotificationIdProvider _notificationIdProvider;
        // These strings are the Intent.Action values that HandleAction switches on.
        // HandleMediaButton maps key codes onto the same strings.
        public const string ActionPlay = "action_play";
        public const string ActionPause = "action_pause";
        public const string ActionNext = "action_next";
        public const string ActionPrevious = "action_previous";
        public const string ActionStop = "action_stop";
        public const string ActionTogglePlayback = "action_toggle_playback";
        public const string ActionStartService = "action_start_service";
        public const string ActionStopService = "action_stop_service";
        public static readonly int RequestCode = 100;

        // Observable.Interval first fires after this many seconds and then every 30 s until its
        // subscription is replaced.
        private const int ShutdownTimerIntervalInSeconds = 30;

        private Session.MediaSessionCompat _mediaSession;
        private Session.MediaControllerCompat _mediaController;
        private ComponentName _eventReceiver;
        private PendingIntent _mediaPendingIntent;

        // Holds this class's own copy of the downloaded artwork. _coverUrl records the URL it
        // belongs to, so CanLoadCover can skip reloading the same image.
        private Bitmap _cover;
        private string _coverUrl;
        // Assigning a new load here disposes any earlier load that is still pending, so only the
        // latest cover request can set _cover.
        private readonly SerialDisposable _loadCoverSubscription = new SerialDisposable();

        // Non-null and non-empty while StartObserve's subscriptions are live. ActionNext and
        // ActionPrevious check it to decide whether observation must be started.
        private CompositeDisposable _audioServiceSubscriptions;
        // Written under _foregroundSync on the UI scheduler, but also read by the property-change
        // subscription on the task pool.
        private volatile bool _isInForeground;
        private readonly object _foregroundSync = new object();
        // Assigning Disposable.Empty disposes whichever shutdown interval is running.
        private readonly SerialDisposable _shutdownTimerSubscription = new SerialDisposable();
        private readonly IAudioNotificationBuilder _audioNotificationBuilder;
        private readonly ILogService _logService;
        private string Tag => GetType().ToString();
        // The same id is used to start the foreground, to call Notify and to call Cancel, so they
        // all act on one notification.
        private int NotificationId => _notificationIdProvider.PlaybackNotification;
        // Set for user stops and when playback becomes NotInitialized. OnDestroy then skips
        // republishing metadata and the notification.
        private bool _userStopped;

        // Android creates services through the parameterless constructor, so dependencies are
        // taken from the container rather than passed in.
        public AudioService()
        {
            _playbackService = IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();
            _schedulerProvider = IoCContainer.Instance.Resolve<IScheduleProvider>();
            _audioNotificationBuilder = IoCContainer.Instance.Resolve<IAudioNotificationBuilder>();
            _logService = IoCContainer.Instance.Resolve<ILogService>();
            _notificationIdProvider = IoCContainer.Instance.Resolve<INotificationIdProvider>();
        }

        public override void OnCreate()
        {
            base.OnCreate();
            _logService.Debug(Tag, nameof(OnCreate));

            // The media-button receiver component becomes the session's receiver. The pending
            // intent broadcasts ACTION_MEDIA_BUTTON to that receiver.
            _eventReceiver = new ComponentName(PackageName, Java.Lang.Class.FromType(typeof(AndroidX.Media.Session.MediaButtonReceiver)).Name);
            Intent mediaEventIntent = new Intent(Intent.ActionMediaButton);
            mediaEventIntent.SetComponent(_eventReceiver);
            _mediaPendingIntent = PendingIntent.GetBroadcast(ApplicationContext, 0, mediaEventIntent, 0);

            // One session lives for the whole service instance and is released only in OnDestroy
            // through RelaseMediaSession.
            _mediaSession = new Session.MediaSessionCompat(this, "RalmetraMediaSession", _eventReceiver, _mediaPendingIntent);
            _mediaController = new Session.MediaControllerCompat(this, _mediaSession);

            // HandleAction sends transport controls through this controller, and they arrive at
            // the session's callback.
            _mediaController.RegisterCallback(new MediaControllerCallback());

            _mediaSession.Active = true;

            // On Lollipop and later the callback is set on the framework session through
            // MediaSessionCallbackProxy, which forwards to this same compat callback. Older
            // versions set the compat callback directly.
            MesiaSessionCallback mesiaSessionCallback = new MesiaSessionCallback(_playbackService);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                ((global::Android.Media.Session.MediaSession)_mediaSession.MediaSession).SetCallback(new MediaSessionCallbackProxy(mesiaSessionCallback));
            }
            else
            {
                _mediaSession.SetCallback(mesiaSessionCallback);
            }
            _mediaSession.SetFlags(Session.MediaSessionCompat.FlagHandlesMediaButtons | Session.MediaSessionCompat.FlagHandlesTransportControls);

        }

        // Returning null offers no binding, so the service is driven only by start intents.
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        [Obsolete("deprecated")]
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // With Sticky, a restarted service can get a null intent after the system kills it.
            // HandleIntent ignores a null intent.
            HandleIntent(intent);
            return StartCommandResult.Sticky;
        }

        private void HandleIntent(Intent intent)
        {
            _logService.Debug(Tag, nameof(HandleIntent));
            // A missing intent or action is a no-op, so observation is not started until an
            // explicit action arrives.
            if (intent == null || intent.Action == null)
            {
                return;
            }
            _logService.Debug(Tag, nameof(HandleIntent) + " Action " + intent.Action);
            string action = intent.Action;
            // Media-button intents carry a KeyEvent and are first translated into one of the
            // action strings.
            if (action == Intent.ActionMediaButton)
            {
                HandleMediaButton(intent);
                return;
            }
            HandleAction(action);
        }

        private void HandleAction(string action)
        {
            switch (action)
            {
                case ActionStartService:
                    {
                        // When already in the foreground, subscriptions are running and would only
                        // be rebuilt, so the start request is dropped.
                        if (_isInForeground) break;
                        StartObserve();
                        break;
                    }
                case ActionStopService:
                    {
                        _userStopped = true;
                        StopObserve();
                        break;
                    }
                case ActionTogglePlayback:
                    {
                        // Skipping takes precedence: a toggle during skipping only stops skipping
                        // and leaves play or pause unchanged.
                        if ((_playbackService.State & PlayerState.Skipping) != 0)
                        {
                            _playbackService.StopSkipping();
                            break;
                        }
                        // Only a state exactly equal to Playing pauses. Any other value, including
                        // Playing combined with another flag, sends Play.
                        if (_playbackService.State == PlayerState.Playing)
                        {
                            _mediaController.GetTransportControls().Pause();
                        }
                        else
                        {
                            _mediaController.GetTransportControls().Play();
                        }
                        break;
                    }
                case ActionPlay:
                    {
                        // IsPlaying short-circuits, so a Play key pressed during playback sends no
                        // transport command.
                        if (_playbackService.IsPlaying())
                        {
                            break;
                        }
                        _mediaController.GetTransportControls().Play();
                        break;
                    }
                case ActionPause:
                    {
                        _mediaController.GetTransportControls().Pause();
                        break;
                    }
                case ActionPrevious:
                    {
                        _mediaController.GetTransportControls().SkipToPrevious();
                        // The skip is always sent first. Observation starts only when the service
                        // is neither in the foreground nor already subscribed, so a skip received
                        // while idle begins tracking state and can later raise the foreground.
                        if (_isInForeground || _audioServiceSubscriptions != null && _audioServiceSubscriptions.Any())
                        {
                            break;
                        }
                        StartObserve();
                        break;
                    }
                case ActionNext:
                    {
                        _mediaController.GetTransportControls().SkipToNext();
                        if (_isInForeground || _audioServiceSubscriptions != null && _audioServiceSubscriptions.Any())
                        {
                            break;
                        }
                        StartObserve();
                        break;
                    }
                case ActionStop:
                    {
                        // Subscriptions are disposed before Stop, so the state change that Stop
                        // causes reaches no handler. StopObserve then ends the service.
                        _userStopped = true;
                        _audioServiceSubscriptions?.Dispose();
                        _mediaController.GetTransportControls().Stop();
                        StopObserve();
                        break;
                    }
            }
        }

        private void HandleMediaButton(Intent intent)
        {
            KeyEvent ke = intent.GetParcelableExtra(Intent.ExtraKeyEvent) as KeyEvent;
            // Only key-down events act, so one press with its down and up events is handled once.
            if (ke == null || ke.Action != KeyEventActions.Down)
            {
                return;
            }
            // Key codes not listed below keep this default and act as Play.
            string actionFromCode = ActionPlay;

            switch (ke.KeyCode)
            {
                case Keycode.Headsethook:
                case Keycode.MediaPlayPause:
                    actionFromCode = ActionTogglePlayback;
                    break;
                case Keycode.MediaPlay:
                    actionFromCode = ActionPlay;
                    break;
                case Keycode.MediaPause:
                    actionFromCode = ActionPause;
                    break;
                case Keycode.MediaStop:
                    actionFromCode = ActionStop;
                    break;
                case Keycode.MediaNext:
                    actionFromCode = ActionNext;
                    break;
                case Keycode.MediaPrevious:
                    actionFromCode = ActionPrevious;
                    break;
            }
            HandleAction(actionFromCode);
        }

        // The session is released before its wrapper is disposed. Both fields are nulled, so
        // UpdatePlaybackState, UpdateMetadata and BuildNotification return early afterwards.
        private void RelaseMediaSession()
        {
            _logService.Debug(Tag, nameof(RelaseMediaSession));
            _mediaSession?.Release();
            _mediaSession?.Dispose();
            _mediaSession = null;
            _mediaController?.Dispose();
            _mediaController = null;
        }

        private void StartObserve()
        {
            _logService.Debug(Tag, nameof(StartObserve));
            // Earlier subscriptions are disposed first, so repeated calls never stack duplicate
            // handlers.
            _audioServiceSubscriptions?.Dispose();
            _audioServiceSubscriptions = new CompositeDisposable();
            // Changes are ignored while there is no audio list. A burst within 100 ms collapses to
            // its last change, which is handled on the UI scheduler.
            _audioServiceSubscriptions.Add(
            _playbackService.StateChangeStream
                .Where(
                    _ =>
                        _playbackService.CurrentAudioList != null)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(_schedulerProvider.UiScheduler)
                .Subscribe(
                    _ =>
                        {
                            // NotInitialized is treated like a user stop: observation ends and
                            // OnDestroy will not republish the notification.
                            if (_playbackService.State == PlayerState.NotInitialized)
                            {
                                _userStopped = true;
                                StopObserve();
                                return;
                            }
                            // The first playing change raises the foreground with a notification
                            // and starts loading the cover. Later changes only refresh the
                            // notification. Either way the shutdown timer is cancelled.
                            if (_playbackService.IsPlaying())
                            {
                                if (_isInForeground)
                                {
                                    UpdateNotification();
                                }
                                else
                                {
                                    StartForeground();
                                    UpdateCover();
                                }
                                UpdatePlaybackState(PlaybackStateCompat.StatePlaying);
                                StopShutdownTimer();
                            }
                            else
                            {
                                // Paused while never raised to the foreground: the notification
                                // and metadata are refreshed, the cover is loaded if missing, and
                                // no playback state is pushed and no timer is started.
                                if (!_isInForeground)
                                {
                                    if (_cover == null)
                                    {
                                        UpdateCover();
                                    }
                                    UpdateNotification();
                                    UpdateMetadata();
                                    return;
                                }
                                // Paused after being in the foreground: the paused state is
                                // published, the foreground is dropped while the notification
                                // stays, and the shutdown countdown starts.
                                UpdatePlaybackState(PlaybackStateCompat.StatePaused);
                                StopForeground();
                                UpdateNotification();
                                StartShutdownTimer();
                            }
                            UpdateMetadata();
                        }));
            // With skipInitial true, the file current at subscribe time is not emitted. Later
            // changes of the current audio file refresh the notification only while in the
            // foreground, and this runs on the task pool.
            _audioServiceSubscriptions.Add(
                ReactiveUI.ReactiveNotifyPropertyChangedMixin.ObservableForProperty(this, prop => prop._playbackService.CurrentAudioList.CurrentAudioFile, false, true)
                    .ObserveOn(_schedulerProvider.TaskPool)
                    .Where(_ => _isInForeground)
                    .Select(
                        v =>
                            v
                                .Value)
                    .Subscribe(_ => UpdateNotification()));
        }

        private void StopShutdownTimer()
        {
            _logService.Debug(Tag, nameof(StopShutdownTimer));
            // Replacing the held disposable disposes the running interval, which stops further
            // ticks.
            _shutdownTimerSubscription.Disposable = Disposable.Empty;
        }

        private void StartShutdownTimer()
        {
            _logService.Debug(Tag, nameof(StartShutdownTimer));
            // Assigning to the SerialDisposable disposes any earlier interval, so at most one
            // shutdown timer runs.
            _shutdownTimerSubscription.Disposable = Observable.Interval(TimeSpan.FromSeconds(ShutdownTimerIntervalInSeconds))
                .ObserveOn(_schedulerProvider.UiScheduler)
                .Subscribe(_ => OnShutdownTimerTick());
        }

        // The timer keeps ticking until cancelled. A tick that finds playback resumed does
        // nothing, and any other tick calls Stop on the playback service.
        private void OnShutdownTimerTick()
        {
            _logService.Debug(Tag, nameof(OnShutdownTimerTick));
            if (_playbackService.IsPlaying())
            {
                return;
            }
            _playbackService.Stop();
        }

        // Not in the foreground: the notification is cancelled and the service stops, and
        // OnDestroy disposes the remaining subscriptions. In the foreground: the foreground is
        // dropped with the notification left visible, the cover bitmap is freed and subscriptions
        // are disposed before stopping.
        public void StopObserve()
        {
            _logService.Debug(Tag, nameof(StopObserve));
            _shutdownTimerSubscription.Disposable = Disposable.Empty;
            if (!_isInForeground)
            {
                NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.Cancel(NotificationId);

                StopSelf();
                return;
            }
            StopForeground();
            _cover?.Recycle();
            _cover?.Dispose();
            _cover = null;
            _coverUrl = null;
            if (_audioServiceSubscriptions != null)
            {
                _audioServiceSubscriptions.Dispose();
                _audioServiceSubscriptions = null;
            }
            StopSelf();
        }

        // The URL is recorded before loading, so CanLoadCover rejects repeat calls for the same
        // cover while a load is pending. The old bitmap is recycled at once, so art is absent
        // until the new load ends.
        private void UpdateCover()
        {
            if (!CanLoadCover())
            {
                return;
            }
            _coverUrl = _playbackService.CurrentAudioList.CoverUrl;
            _cover?.Recycle();
            _cover?.Dispose();
            _cover = null;
            // Picasso's Get blocks, so it runs on the task pool. Height 0 keeps the aspect ratio
            // at width 512, OnlyScaleDown leaves smaller images unenlarged, and Rgb565 halves
            // memory compared with ARGB_8888.
            _loadCoverSubscription.Disposable =
                Observable.Start(
                    () =>
                        Picasso.With(this)
                            .Load(_playbackService.CurrentAudioList.CoverUrl)
                            .Config(Bitmap.Config.Rgb565)
                            .Resize(512, 0)
                            .OnlyScaleDown()
                            .Get(),
                    _schedulerProvider.TaskPool)
                    .ObserveOn(_schedulerProvider.UiScheduler).Subscribe(
                        image =>
                            {
                                // A mutable copy is stored, so the bitmap recycled later by this
                                // class is its own copy rather than the one Picasso returned.
                                _cover = image.Copy(image.GetConfig(), true);
                                UpdateMetadata();
                                UpdateNotification();
                            },
                        OnError);
        }

        // Cover load failures are only logged. _cover stays null, and _coverUrl still matches, so
        // the same URL is not retried.
        private void OnError(Exception e)
        {
            Log.Debug(nameof(AudioService), e.Message);
        }

        // Loading is allowed only with an audio list that has a cover whose URL differs from the
        // last one recorded. For example, with _coverUrl "a", a list URL "a" gives false and "b"
        // gives true when HasCover holds.
        private bool CanLoadCover()
        {
            if (_playbackService?.CurrentAudioList == null)
            {
                return false;
            }
            return (_coverUrl == null || _coverUrl != _playbackService.CurrentAudioList.CoverUrl)
                   && _playbackService.CurrentAudioList.HasCover;
        }

        // Playing offers only Pause, because the assignment replaces Play, and any other state
        // offers Play. Next and previous are added when the list has such files. The position is
        // scaled by 1000, so 12.5 becomes 12500 ms, stamped with ElapsedRealtime at speed 1.0.
        private void UpdatePlaybackState(int state)
        {
            if (_playbackService.CurrentAudioList == null || _mediaSession == null)
            {
                return;
            }
            long actions = PlaybackStateCompat.ActionPlay;
            if (state == PlaybackStateCompat.StatePlaying)
            {
                actions = PlaybackStateCompat.ActionPause;
            }
            if (_playbackService.CurrentAudioList.HasNextFile())
            {
                actions |= PlaybackStateCompat.ActionSkipToNext;
            }
            if (_playbackService.CurrentAudioList.HasPreviousFile())
            {
                actions |= PlaybackStateCompat.ActionSkipToPrevious;
            }

            PlaybackStateCompat.Builder stateBuilder = new PlaybackStateCompat.Builder()
                .SetActions(actions)
                .SetState(state, (long)(_playbackService.CurrentAudioList.CurrentAudioFile.CurrentPosition * 1000), 1.0f,
                    SystemClock.ElapsedRealtime());
            _mediaSession.SetPlaybackState(stateBuilder.Build());
        }

        // Skipped when there is no list or the session is released. Art is added only once a cover
        // has loaded.
        private void UpdateMetadata()
        {
            if (_playbackService.CurrentAudioList == null || _mediaSession == null)
            {
                return;
            }
            MediaMetadataCompat.Builder metadataBuilder = new MediaMetadataCompat.Builder();
            // The current file's title goes under the album key and the list's title under the
            // title key.
            metadataBuilder.PutString(MediaMetadataCompat.MetadataKeyAlbum, _playbackService.CurrentAudioList.CurrentAudioFile.Title); 
            metadataBuilder.PutString(MediaMetadataCompat.MetadataKeyTitle, _playbackService.CurrentAudioList.Title); 
            if (_cover != null)
            {
                metadataBuilder.PutBitmap(MediaMetadataCompat.MetadataKeyArt, _cover); 
            }
            _mediaSession.SetMetadata(metadataBuilder.Build());
        }

        // Notify with the fixed id replaces the existing notification. Nothing is posted after the
        // session is released.
        private void UpdateNotification()
        {
            var notification = BuildNotification();
            if (notification == null)
            {
                return;
            }
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.Notify(NotificationId, notification);
        }

        // If no notification can be built, the foreground is not raised and _isInForeground stays
        // false. The flag and the start call change together under the lock.
        private void StartForeground()
        {
            _logService.Debug(Tag, nameof(StartForeground));
            var notification = BuildNotification();
            if (notification == null)
            {
                return;
            }
            lock (_foregroundSync)
            {
                _isInForeground = true;
                StartForeground(NotificationId, notification);
            }
        }

        private void StopForeground()
        {
            _logService.Debug(Tag, nameof(StopForeground));
            lock (_foregroundSync)
            {
                _isInForeground = false;
                // Passing false keeps the notification posted, so paused controls stay visible
                // outside the foreground.
                StopForeground(false);
            }
        }

        // Returns null once the session is released. The session token lets the notification's
        // controls target this session.
        public Notification BuildNotification()
        {
            if (_mediaSession == null)
            {
                return null;
            }
            return _audioNotificationBuilder.BuildAudioNotification(_mediaSession.SessionToken, _cover, _playbackService);
        }

        // Subscriptions are disposed first so no handler runs during teardown. Unless stopped by
        // the user, the last metadata and notification are republished while the session still
        // exists, and only then is the session released.
        public override void OnDestroy()
        {
            _logService.Debug(Tag, nameof(OnDestroy));
            DisposeSubscriptionsInAudioService();
            if (!_userStopped)
            {
                UpdateMetadata();
                UpdateNotification();
            }
            RelaseMediaSession();
            base.OnDestroy();
        }

        // When the app's task is removed, playback is stopped and cleared before StopObserve ends
        // the service.
        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
            DisposeSubscriptionsInAudioService();

            _playbackService.StopAndClear();
            StopObserve();
        }

        // The SerialDisposable holders stay usable after their contents are disposed. Only the
        // composite is nulled, and StartObserve recreates it.
        private void DisposeSubscriptionsInAudioService()
        {
            _audioServiceSubscriptions?.Dispose();
            _audioServiceSubscriptions = null;
            _shutdownTimerSubscription.Disposable = Disposable.Empty;
            _loadCoverSubscription.Disposable = Disposable.Empty;
        }

        // Maps session transport commands onto the playback service. Both the compat session and
        // the framework proxy call into this one instance.
        private class MesiaSessionCallback : Session.MediaSessionCompat.Callback
        {
            private readonly IRalmetraPlaybackService _playbackService;

            public MesiaSessionCallback(IRalmetraPlaybackService playbackService)
            {
                _playbackService = playbackService;
            }

            public override void OnPlay()
            {
                base.OnPlay();
                // The observable from Play is subscribed without handlers, so its result is
                // discarded.
                _playbackService.Play().Subscribe();
            }

            public override void OnPause()
            {
                base.OnPause();
                _playbackService.PauseAndSync();
            }

            public override void OnSkipToNext()
            {
                base.OnSkipToNext();

                _playbackService.RequestNextFile();
            }

            public override void OnSkipToPrevious()
            {
                base.OnSkipToPrevious();

                _playbackService.RequestPreviousFile();
            }

            public override void OnStop()
            {
                base.OnStop();

                _playbackService.Stop();
            }
        }

        // Forwards framework callbacks to the compat callback. Callbacks the compat class does not
        // override, such as seek, queue item, search, media id and custom action, reach its base
        // defaults.
        [TargetApi(Value = 21)]
        private class MediaSessionCallbackProxy : global::Android.Media.Session.MediaSession.Callback
        {
            private readonly MesiaSessionCallback _mediaSessionCallback;

            public MediaSessionCallbackProxy(MesiaSessionCallback mesiaSessionCallback)
            {
                _mediaSessionCallback = mesiaSessionCallback;
            }

            public override void OnPlay()
            {
                _mediaSessionCallback.OnPlay();
            }

            public override void OnSkipToQueueItem(long queueId)
            {
                _mediaSessionCallback.OnSkipToQueueItem(queueId);
            }

            public override void OnSeekTo(long position)
            {
                _mediaSessionCallback.OnSeekTo(position);
            }

            public override void OnPlayFromMediaId(string mediaId, Bundle extras)
            {
                _mediaSessionCallback.OnPlayFromMediaId(mediaId, extras);
            }

            public override void OnPause()
            {
                _mediaSessionCallback.OnPause();
            }

            public override void OnPlayFromSearch(string query, Bundle extras)
            {
                _mediaSessionCallback.OnPlayFromSearch(query, extras);
            }

            public override void OnCustomAction(string action, Bundle extras)
            {
                _mediaSessionCallback.OnCustomAction(action, extras);
            }

            public override void OnSkipToPrevious()
            {
                _mediaSessionCallback.OnSkipToPrevious();
            }

            public override void OnSkipToNext()
            {
                _mediaSessionCallback.OnSkipToNext();
            }

            public override void OnStop()
            {
                _mediaSessionCallback.OnStop();
            }
        }

        private class MediaControllerCallback : Session.MediaControllerCompat.Callback
        {
            public override void OnMetadataChanged(MediaMetadataCompat metadata)
            {
                base.OnMetadataChanged(metadata);
            }

            public override void OnPlaybackStateChanged(PlaybackStateCompat state)
            {
                base.OnPlaybackStateChanged(state);
            }
        }
    }
}
