/*
 * Runs an Android media browser service that owns the media session for audiobook playback, serves
 * the browse tree to media clients, and keeps a foreground notification while playback is
 * controlled. OnCreate resolves core services and, when the database exists, runs app
 * initialization; PostAppInit then resolves the playback services, creates the session through
 * InitMedia and starts draining a replayed stream of ServiceActions on the UI thread.
 * OnStartCommand turns intents into ServiceActions, and HandleAction starts playback observation,
 * which may first load a publication, before forwarding commands to the session's transport
 * controls. Those commands reach MediaSessionCallback, which drives the playback service. State
 * changes arriving through ObservePlayback update the session state, metadata, cover and
 * notification, and a pause starts a shutdown timer; StopObserve tears the service down.
 */
using System;
using System.Linq;
using System.Reactive;
using Notification = global::Android.App.Notification;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android.Views;
using AndroidX.Media;
using AndroidX.Media.Session;
using Java.Lang;
using Ralmetra.Car;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.AudioBrowser;
using Ralmetra.Droid.Background;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Notifications;
using static Ralmetra.Events.AppEvents;
using Ralmetra.Exceptions;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync.Download.Temp;
using Ralmetra.Player;
using Ralmetra.Publication;
using Optional;
using Optional.Linq;
using Optional.Unsafe;

namespace Ralmetra.Droid.Player
{
    /// <summary>
    /// Exported with the MediaBrowserService intent filter so external media browsers can bind; the
    /// media-playback foreground type matches the StartForeground call made for every handled start
    /// command.
    /// </summary>
    [Service(
        Name = "ralmetra.player.AudioService",
        Enabled = true,
        Exported = true,
        ForegroundServiceType = ForegroundService.TypeMediaPlayback)]
    [IntentFilter(new[] { "android.media.browse.MediaBrowserService" })]
    public class AudioService : MediaBrowserServiceCompat
    {
        // Intent action names read in HandleIntent and dispatched in HandleAction; the two jump
        // actions also serve as custom action names sent through the transport controls and
        // matched in MediaSessionCallback.OnCustomAction.
        public const string ActionPlay = "action_play";
        public const string ActionPause = "action_pause";
        public const string ActionNext = "action_next";
        public const string ActionPrevious = "action_previous";
        public const string ActionStop = "action_stop";
        public const string ActionTogglePlayback = "action_toggle_playback";
        public const string ActionStartService = "action_start_service";
        public const string ActionStopService = "action_stop_service";
        public const string ActionJumpForward = "action_jump_forward";
        public const string ActionJumpBackward = "action_jump_backward";
        // Intent extra holding a publication id as a Guid string; HandleIntent turns a missing or
        // unparseable value into None, and the action is still queued.
        public const string DocumentIdKey = "document_id";
        public const int RequestCode = 100;

        // Seconds the service waits after a pause in the foreground before OnShutdownTimerTick
        // stops playback, provided it is still not playing.
        private const int ShutdownTimerIntervalInSeconds = 30;
        // How long the placeholder notification from BuildNotification stays before its timer
        // calls StopForeground, unless a start command or a real notification arrives first.
        private static readonly TimeSpan CloseNotificationTimer = TimeSpan.FromSeconds(5);
        // Throttle window for the playback state stream: a burst of changes less than 100 ms apart
        // is delivered to OnPlaybackStateChanged as its last change only.
        private static readonly TimeSpan PlaybackStateInterval = TimeSpan.FromMilliseconds(100);
        // Each SerialDisposable holds at most one live subscription; assigning a new one disposes
        // the previous, and assigning Disposable.Empty cancels it.
        private readonly SerialDisposable _shutdownTimerSubscription = new SerialDisposable();
        private readonly SerialDisposable _loadCoverSubscription = new SerialDisposable();
        private readonly SerialDisposable _closeNotificationSubscription = new SerialDisposable();
        private readonly SerialDisposable _appInitializedSubscription = new SerialDisposable();
        private readonly SerialDisposable _playbackSpeedSubscription = new SerialDisposable();
        // Event subscriptions made by InitAudioBrowser; ReleaseAudioBrowser clears them so a later
        // reconnect can subscribe again.
        private readonly CompositeDisposable _mediaEventsSubscription = new CompositeDisposable();
        // Subscriptions made by ObservePlayback; whether it holds any item is what
        // IsObservingPlayback reports.
        private readonly CompositeDisposable _playbackSubscriptions = new CompositeDisposable();
        // A ReplaySubject keeps every queued action, so actions pushed by OnStartCommand before
        // PostAppInit subscribes are replayed to HandleAction once it does.
        private readonly ReplaySubject<ServiceAction> _actionStream = new ReplaySubject<ServiceAction>();
        // Guards the foreground flag together with the placeholder-timer state, which
        // OnStartCommand, StartForeground and StopForeground change.
        private readonly object _foregroundSync = new object();
        private readonly object _postAppInitSync = new object();
        // Static so IsRunningInForeground can be queried without a service instance.
        private static volatile bool _isInForeground;
        // These two flags make PostAppInit run its body once even though OnCreate,
        // HandleAppInitialized and OnStartCommand can each call it.
        private volatile bool _isPostAppInitInvoking;
        private volatile bool _wasPostAppInitInvoked;
        // Set by OnStartCommand; the placeholder timer in BuildNotification only calls
        // StopForeground while this is false.
        private volatile bool _actionWasReceived;
        // Mirrors the last ChapterDownloadingStateChanged event; while true, media errors are
        // suppressed and OnChapterChanged does nothing.
        private volatile bool _isChapterDownloading;
        // True from OpenAudio until the first Playing state; while set, a Faulted state is not
        // reported and a chapter change does not publish Paused.
        private bool _isSwitchingAudioContent;
        // The session, controller and browser are None until InitMedia and become None again in
        // ReleaseMediaSession.
        private Option<MediaSessionCompat> _mediaSession = Option.None<MediaSessionCompat>();
        private Option<MediaControllerCompat> _mediaController = Option.None<MediaControllerCompat>();
        private Option<MediaBrowserCompat> _mediaBrowser = Option.None<MediaBrowserCompat>();
        // Evaluated on each access, so before InitMedia every command sent through it is dropped
        // without effect.
        private Option<MediaControllerCompat.TransportControls> TransportControls =>
            _mediaController.Map(x => x.GetTransportControls());
        // Stays null until PostAppInit resolves it; OnTaskRemoved and StopForeground check for
        // null before using it.
        private IRalmetraPlaybackService _playbackService;
        private IAudioNotificationBuilder _audioNotificationBuilder;
        private ITempFileDownloadService _tempFileDownloadService;
        private IPlaybackCoverLoader _coverLoader;
        private IRealmFactory _realmFactory;
        private IDatabasePathProvider _databasePathProvider;
        private IAppIniter _appIniter;
        // Decoded cover bitmaps owned by the service; ClearBitmapResources recycles them, and a
        // None value makes the observers reload the cover.
        private Option<Bitmap> _albumArt = Option.None<Bitmap>();
        private Option<Bitmap> _smallAlbumArt = Option.None<Bitmap>();
        private ComponentName _eventReceiver;
        private PendingIntent _mediaPendingIntent;
        private IPlaybackStateBuilder _playbackStateBuilder;
        private IAudioBrowseTree _audioBrowseTree;
        private Option<ICarEventsManager> _audioBrowserEventsManager = Option.None<ICarEventsManager>();
        private Option<IAudioNotReadyService> _audioNotReadyService = Option.None<IAudioNotReadyService>();
        // True once ObservePlayback has added its subscriptions, even when no audio list exists,
        // since it then adds Disposable.Empty.
        private bool IsObservingPlayback => _playbackSubscriptions.Any();
        public static bool IsRunningInForeground() => _isInForeground;

        // Resolves the services needed before initialization; without a database only the media
        // session is set up, otherwise app initialization runs off the UI thread and PostAppInit
        // follows on the UI thread.
        public override void OnCreate()
        {
            DroidLogService.Instance.Init();
            this.LogDebug("OnCreate");
            base.OnCreate();
            Native.DroidContainerIniter.InitContainer();
            _databasePathProvider = IoCContainer.Instance.Resolve<IDatabasePathProvider>();
            _appIniter = IoCContainer.Instance.Resolve<IAppIniter>();
            _realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
            _audioBrowseTree = IoCContainer.Instance.Resolve<IAudioBrowseTree>();
            _playbackStateBuilder = IoCContainer.Instance.Resolve<IPlaybackStateBuilder>();

            // With no database, only InitMedia runs, so the session exists but the playback
            // service and notification builder stay unresolved.
            if (!_databasePathProvider.DatabaseExists(true))
            {
                InitMedia();
            }
            else
            {
                // On failure, OnAppInitError reports the error and stops the service.
                _appIniter
                    .Init()
                    .RunInTaskObserveOnUI()
                    .Subscribe(_ => PostAppInit(), OnAppInitError);
            }
        }

        // Only logs; binding is handled by the base media browser service.
        public override global::Android.OS.IBinder OnBind(Intent intent)
        {
            this.LogDebug("OnBind");
            return base.OnBind(intent);
        }

        // Wraps the cause in an AppInitException for reporting and stops the service, since
        // nothing can be played without initialization.
        private void OnAppInitError(System.Exception exception)
        {
            string error = "OnAppInitError: error during initialization";
            this.LogReport(new AppInitException(error, exception), error);
            StopSelf();
        }

        // Idempotent setup run after app initialization: a quick check of both flags without the
        // lock, then a re-check inside it, so the resolve and subscribe steps happen once.
        private void PostAppInit()
        {
            this.LogDebug($"{nameof(PostAppInit)}. IsPostAppInitInvoking={_isPostAppInitInvoking}, WasPostAppInitInvoked={_wasPostAppInitInvoked}.");

            if (_isPostAppInitInvoking || _wasPostAppInitInvoked)
            {
                return;
            }

            lock (_postAppInitSync)
            {
                if (_wasPostAppInitInvoked)
                {
                    return;
                }

                _isPostAppInitInvoking = true;

                _playbackService = IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();
                _audioNotificationBuilder = IoCContainer.Instance.Resolve<IAudioNotificationBuilder>();
                _coverLoader = IoCContainer.Instance.Resolve<IPlaybackCoverLoader>();
                _tempFileDownloadService = IoCContainer.Instance.Resolve<ITempFileDownloadService>();

                // InitMedia creates the session only if it does not exist, so calling it here
                // after an earlier call from OnCreate is harmless.
                InitMedia();

                // This subscription is not stored and lasts for the service's lifetime;
                // subscribing replays every action queued so far.
                _actionStream
                    .AsObservable()
                    .ObserveOnUI()
                    .Subscribe(HandleAction);

                // Set only after the action stream is subscribed, so a concurrent caller that sees
                // the flag finds the setup complete.
                _wasPostAppInitInvoked = true;
                _isPostAppInitInvoking = false;
            }

            this.LogDebug($"{nameof(PostAppInit)} finished - playback service is {_playbackService}");
        }

        // Builds the media session once: Or runs its factory only while the session is None and
        // stores the returned session.
        private void InitMedia()
        {
            this.LogDebug($"{nameof(InitMedia)}");

            _mediaSession = _mediaSession.Or(() =>
            {
                // Media button broadcasts are routed to MediaButtonReceiver in this package.
                _eventReceiver = new ComponentName(
                    PackageName,
                    Java.Lang.Class.FromType(typeof(MediaButtonReceiver)).Name);

                var intent = new Intent(Intent.ActionMediaButton);
                intent.SetComponent(_eventReceiver);

                // The pending intent is immutable, as newer Android versions require a mutability
                // flag on every PendingIntent.
                _mediaPendingIntent = PendingIntent.GetBroadcast(
                    ApplicationContext,
                    0,
                    intent,
                    PendingIntentFlags.Immutable);

                var session = new MediaSessionCompat(
                    this,
                    "RalmetraMediaSession",
                    _eventReceiver,
                    _mediaPendingIntent);

                // A controller on the service's own session supplies the TransportControls that
                // HandleAction uses; its commands arrive back in the session callback.
                var controller = new MediaControllerCompat(this, session);

                // Publishing the token lets bound media browser clients connect to this session.
                SessionToken = session.SessionToken;
                controller.RegisterCallback(new MediaControllerCallback());
                _mediaController = Option.Some(controller);

                session.Active = true;
                session.SetFlags(
                    MediaSessionCompat.FlagHandlesMediaButtons |
                    MediaSessionCompat.FlagHandlesTransportControls);

                // The AppInitialized subscription is made before the IsAppInitialized check, so
                // the event cannot be missed between the two; if initialization already happened,
                // the subscription is cancelled and the callback set directly.
                _appInitializedSubscription.Disposable =
                    EventsHub.EventsStream<AppInitialized>()
                        .Take(1)
                        .RunInUIObserveOnUI()
                        .Subscribe(_ => HandleAppInitialized());

                // In this branch HandleAppInitialized is not run, so no AudioNotReadyService is
                // created here.
                if (_appIniter.IsAppInitialized)
                {
                    _appInitializedSubscription.Disposable = Disposable.Empty;
                    session.SetCallback(CreateMediaSessionCallback());
                }

                _playbackSpeedSubscription.Disposable =
                    EventsHub.EventsStream<AudioSettingsEvents.PlaybackSpeedChanged>()
                        .ObserveOnUI()
                        .Subscribe(_ => OnPlaybackSpeedChanged());

                // The service connects to itself as a browser client;
                // AudioBrowseConnectionCallback reacts to that connection by starting or releasing
                // the browser event subscriptions.
                var mediaBrowser = new MediaBrowserCompat(
                    this,
                    new ComponentName(this, Java.Lang.Class.FromType(typeof(AudioService))),
                    new AudioBrowseConnectionCallback(this),
                    null);

                _mediaBrowser = Option.Some(mediaBrowser);
                mediaBrowser.Connect();
                
                return session;
            });
        }

        // Runs once, on the first AppInitialized event: installs the session callback, starts the
        // not-ready service and then completes PostAppInit.
        private void HandleAppInitialized()
        {
            this.LogDebug($"{nameof(HandleAppInitialized)}");

            _mediaSession.MatchSome(session =>
            {
                session.SetCallback(CreateMediaSessionCallback());
            });

            var audioNotReadyService = IoCContainer.Instance.Resolve<IAudioNotReadyService>();
            audioNotReadyService.InitSubscription();
            _audioNotReadyService = Option.Some(audioNotReadyService);

            PostAppInit();
        }

        // Resolves each dependency from the container at the time of the call, so the callback is
        // only created once the app is initialized.
        private MediaSessionCallback CreateMediaSessionCallback()
        {
            return new MediaSessionCallback(
                this,
                _appIniter,
                IoCContainer.Instance.Resolve<IRalmetraPlaybackService>(),
                IoCContainer.Instance.Resolve<IRealmFactory>(),
                IoCContainer.Instance.Resolve<IMediaPublicationOpenHandler>(),
                IoCContainer.Instance.Resolve<ISettingsReader>(),
                IoCContainer.Instance.Resolve<IPlaybackSearchService>());
        }

        // Subscribes, on the UI thread, to the events that reload browse nodes, report errors,
        // clear state and track chapters, collecting them in one composite.
        private void InitAudioBrowser()
        {
            this.LogDebug($"{nameof(InitAudioBrowser)}");

            var audioBrowserEventsManager = IoCContainer.Instance.Resolve<ICarEventsManager>();

            EventsHub.EventsStream<AudioBrowserEvents.ReloadAudioBrowserView>()
                .ObserveOnUI()
                .Subscribe(ReloadUi)
                .DisposeWith(_mediaEventsSubscription);

            EventsHub.EventsStream<AudioMediaEvents.OpenMediaError>()
                .ObserveOnUI()
                .Subscribe(OnMediaError)
                .DisposeWith(_mediaEventsSubscription);

            EventsHub.EventsStream<AudioMediaEvents.ClearPlaybackState>()
                .ObserveOnUI()
                .Subscribe(_ => ClearPlaybackState())
                .DisposeWith(_mediaEventsSubscription);

            EventsHub.EventsStream<AudioMediaEvents.ChapterDownloadingStateChanged>()
                .ObserveOnUI()
                .Subscribe(OnChapterDownloadingStateChanged)
                .DisposeWith(_mediaEventsSubscription);

            EventsHub.EventsStream<AudioListEvents.CurrentAudioFileChanged>()
                .ObserveOnUI()
                .Subscribe(_ => OnChapterChanged())
                .DisposeWith(_mediaEventsSubscription);

            audioBrowserEventsManager.Init();
            _audioBrowserEventsManager = Option.Some(audioBrowserEventsManager);
        }

        // Publishes StateNone with position 0 and speed 0, resetting what connected clients show.
        private void ClearPlaybackState()
        {
            _mediaSession.MatchSome(session =>
            {
                var playbackStateBuilder = new PlaybackStateCompat.Builder()
                    .SetState(PlaybackStateCompat.StateNone, 0, 0.0f);
                session.SetPlaybackState(playbackStateBuilder.Build());
            });
        }

        // Publishes an error state carrying the event's message, but only when
        // ShouldShowMediaError allows it.
        private void OnMediaError(AudioMediaEvents.OpenMediaError error)
        {
            if (!ShouldShowMediaError())
            {
                return;
            }
            
            _mediaSession.MatchSome(session =>
            {
                var playbackStateBuilder = new PlaybackStateCompat.Builder()
                    .SetState(PlaybackStateCompat.StateError, 0, 0.0f)
                    .SetErrorMessage(PlaybackStateCompat.StateError, error.Message);
                session.SetPlaybackState(playbackStateBuilder.Build());
            });
        }

        // Before full initialization every error is shown; afterwards only when no chapter is
        // downloading and the audio is neither ended nor ready, so an error raised while a chapter
        // downloads is hidden.
        private bool ShouldShowMediaError()
        {
            if (!_appIniter.IsAppInitialized ||
                !_wasPostAppInitInvoked)
            {
                return true;
            }

            return
                !_isChapterDownloading &&
                !_playbackService.IsAudioEnded() &&
                !_playbackService.IsAudioReadyToPlay();
        }

        // Downloading maps to StateBuffering and finishing to StatePaused, whatever state was
        // shown before.
        private void OnChapterDownloadingStateChanged(
            AudioMediaEvents.ChapterDownloadingStateChanged stateChanged)
        {
            _isChapterDownloading = stateChanged.IsDownloading;
            UpdatePlaybackState(
                stateChanged.IsDownloading
                    ? PlaybackStateCompat.StateBuffering
                    : PlaybackStateCompat.StatePaused);
        }

        // Skipped while playing or downloading; otherwise refreshes the paused state, unless
        // content is being switched, and the metadata for the new chapter.
        private void OnChapterChanged()
        {
            if (_playbackService.IsPlaying() || _isChapterDownloading)
            {
                return;
            }

            if (!_isSwitchingAudioContent)
            {
                UpdatePlaybackState(PlaybackStateCompat.StatePaused);
            }

            UpdateMetadata();
        }

        // Republishes the playing state built from the playback service so clients get current
        // values; ignored while not playing.
        private void OnPlaybackSpeedChanged()
        {
            if (!_playbackService.IsPlaying())
            {
                return;
            }

            UpdatePlaybackState(PlaybackStateCompat.StatePlaying);
        }

        // Called on browser connection failure or suspension and from OnDestroy; Clear keeps the
        // composite reusable, so a later connection can run InitAudioBrowser again.
        private void ReleaseAudioBrowser()
        {
            _mediaEventsSubscription.Clear();
            _appInitializedSubscription.Disposable = Disposable.Empty;
            
            _audioBrowserEventsManager.MatchSome(m => m.Dispose());
            _audioBrowserEventsManager = Option.None<ICarEventsManager>();

            _audioNotReadyService.MatchSome(s => s.Dispose());
            _audioNotReadyService = Option.None<IAudioNotReadyService>();
        }

        // Any value outside the three handled cases throws ArgumentOutOfRangeException on the UI
        // thread.
        private void ReloadUi(AudioBrowserEvents.ReloadAudioBrowserView reloadUiRequest)
        {
            switch (reloadUiRequest)
            {
                case AudioBrowserEvents.ReloadAudioBrowserView.RecentlyPlayed:
                    ReloadRecentlyPlayed();
                    break;
                case AudioBrowserEvents.ReloadAudioBrowserView.AllTabs:
                    ReloadAllTabs();
                    break;
                case AudioBrowserEvents.ReloadAudioBrowserView.All:
                    ReloadAllUi();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reloadUiRequest));
            }
        }

        // The ids passed to NotifyChildrenChanged name browse nodes, so clients reload them
        // through OnLoadChildren.
        private void ReloadRecentlyPlayed()
        {
            NotifyChildrenChanged("RecentlyPlayed");
        }

        private void ReloadAllTabs()
        {
            NotifyChildrenChanged("RecentlyPlayed");
            NotifyChildrenChanged("Audiobooks");
            NotifyChildrenChanged("TTS");
        }

        // "__ROOT__" is the root id returned by OnGetRoot, so the whole tree is reloaded as well
        // as each tab.
        private void ReloadAllUi()
        {
            NotifyChildrenChanged("__ROOT__");
            NotifyChildrenChanged("RecentlyPlayed");
            NotifyChildrenChanged("Audiobooks");
            NotifyChildrenChanged("TTS");
        }

        // Returning null refuses the connection for callers that PackageValidator does not
        // recognize; accepted callers get the "__ROOT__" node.
        public override BrowserRoot OnGetRoot(string clientPackageName, int clientUid, Bundle rootHints)
        {
            this.LogDebug("OnGetRoot clientPackageName:" + clientPackageName);
            
            if (!PackageValidator.IsKnownCaller(this, clientPackageName, clientUid))
            {
                return null;
            }

            return new BrowserRoot("__ROOT__", null);
        }

        // A missing node and a node with no children both send null instead of a list.
        public override void OnLoadChildren(string parentId, MediaBrowserServiceCompat.Result result)
        {
            _audioBrowseTree.ViewsForParentKey(parentId)
                .Match(
                    views =>
                    {
                        var mediaItems = new global::Android.Runtime.JavaList<MediaBrowserCompat.MediaItem>(
                            views.Select(meta => new MediaBrowserCompat.MediaItem(
                                meta.Description,
                                meta.Flags())));

                        if (mediaItems.IsEmpty)
                        {
                            result.SendResult(null);
                            return;
                        }

                        result.SendResult(mediaItems);
                    },
                    () => result.SendResult(null));
        }

        // Handles each start intent; a null intent or one without an action comes from a system
        // restart and only returns Sticky, without entering the foreground.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            this.LogTrace($"OnStartCommand action: " + intent
                .SomeNotNull()
                .Map(x => x.Action)
                .ValueOr(string.Empty));

            var isIntentCorrect = intent
                .SomeNotNull()
                .FlatMap(x => x.Action.SomeNotNull())
                .HasValue;

            if (!isIntentCorrect)
            {
                this.LogTrace("OnStartCommand missing action. Service restarted by system.");
                return StartCommandResult.Sticky;
            }

            // Marks that an action arrived and cancels any placeholder-closing timer before going
            // on.
            lock (_foregroundSync)
            {
                this.LogTrace("OnStartCommand clear _closeNotificationSubscription.");
                _actionWasReceived = true;
                _closeNotificationSubscription.Disposable = Disposable.Empty;
            }

            // Without a database the action is dropped, but the service still asks to be
            // restarted.
            if (!_databasePathProvider.DatabaseExists(true))
            {
                this.LogDebug("OnStartCommand cannot handle action. Db doesn't exist!");
                return StartCommandResult.Sticky;
            }
            
            // Covers app initialization that finished without PostAppInit running yet.
            if (_appIniter.IsAppInitialized && !_wasPostAppInitInvoked)
            {
                PostAppInit();
            }


            // Enters the foreground before handling the action, so the service is already
            // foreground when the action runs.
            StartForeground();
            HandleIntent(intent);

            return StartCommandResult.Sticky;
        }

        // Media button intents are translated by HandleMediaButton; any other action is queued
        // with its optional document id for HandleAction.
        private void HandleIntent(Intent intent)
        {
            this.LogDebug($"HandleIntent");

            intent
                .SomeNotNull()
                .Where(x => !string.IsNullOrEmpty(x.Action))
                .MatchSome(
                    request =>
                    {
                        this.LogDebug("HandleIntent Action " + request.Action);

                        switch (request.Action)
                        {
                            case Intent.ActionMediaButton:
                                HandleMediaButton(request);
                                break;
                            default:
                                // For example, a document_id of "abc" fails Guid.TryParse and
                                // gives None, so the action is queued without a publication.
                                var documentId = intent.GetStringExtra(DocumentIdKey)
                                    .SomeNotNull()
                                    .FlatMap(value => Guid.TryParse(value, out var parsedId)
                                        ? Option.Some(parsedId)
                                        : Option.None<Guid>());
                                _actionStream.OnNext(new ServiceAction(request.Action, documentId));
                                break;
                        }
                    });
        }

        // Maps one accepted key event to a service action; any key code not listed falls back to
        // ActionPlay.
        private void HandleMediaButton(Intent intent)
        {
            var keyEvent = intent.GetParcelableExtra(Intent.ExtraKeyEvent) as KeyEvent;

            // A missing key event or any action other than 0 is ignored, so no action is queued
            // for it.
            if (keyEvent == null || keyEvent.Action != 0)
            {
                return;
            }

            string action = ActionPlay;
            switch (keyEvent.KeyCode)
            {
                case Keycode.Headsethook:
                case Keycode.MediaPlayPause:
                    action = ActionTogglePlayback;
                    break;
                case Keycode.MediaPlay:
                    action = ActionPlay;
                    break;
                case Keycode.MediaPause:
                    action = ActionPause;
                    break;
                case Keycode.MediaStop:
                    action = ActionStop;
                    break;
                case Keycode.MediaNext:
                    action = ActionNext;
                    break;
                case Keycode.MediaPrevious:
                    action = ActionPrevious;
                    break;
            }

            _actionStream.OnNext(new ServiceAction(action));
        }

        // Runs on the UI thread for each queued action; commands that need playback start
        // observation first and pass the handler as a continuation that runs once playback is
        // ready.
        private void HandleAction(ServiceAction serviceAction)
        {
            var action = serviceAction.Action;
            this.LogDebug($"HandleAction " + action);

            switch (action)
            {
                // Starts observation with no continuation, and does nothing if observation is
                // already running.
                case ActionStartService:
                    if (!IsObservingPlayback)
                    {
                        StartObserve(serviceAction, Option.None<System.Action>());
                    }
                    break;
                case ActionStopService:
                    StopObserve();
                    break;
                case ActionTogglePlayback:
                    if (!IsObservingPlayback)
                    {
                        StartObserve(serviceAction, Option.Some<System.Action>(HandleTogglePlayback));
                    }
                    else
                    {
                        HandleTogglePlayback();
                    }
                    break;
                case ActionPlay:
                    if (!IsObservingPlayback)
                    {
                        StartObserve(serviceAction, Option.Some<System.Action>(HandlePlay));
                    }
                    else
                    {
                        HandlePlay();
                    }
                    break;
                // Pause goes straight to the transport controls without starting observation.
                case ActionPause:
                    var controlsPause = TransportControls;
                    controlsPause.MatchSome(controls => controls.Pause());
                    break;
                case ActionPrevious:
                    if (!IsObservingPlayback)
                    {
                        StartObserve(serviceAction, Option.Some<System.Action>(HandlePrevious));
                    }
                    else
                    {
                        HandlePrevious();
                    }
                    break;
                case ActionNext:
                    if (!IsObservingPlayback)
                    {
                        StartObserve(serviceAction, Option.Some<System.Action>(HandleNext));
                    }
                    else
                    {
                        HandleNext();
                    }
                    break;
                // Subscriptions are cleared before stopping, so the resulting state change does
                // not reach OnPlaybackStateChanged; StopObserve then leaves the foreground and
                // stops the service.
                case ActionStop:
                    _playbackSubscriptions.Clear();
                    var controlsStop = TransportControls;
                    controlsStop.MatchSome(controls => controls.Stop());
                    StopObserve();
                    break;
                // Sent as a custom action whose bundle marks the source as "Notification", under
                // the key that MediaSessionCallback reads in OnCustomAction.
                case ActionJumpForward:
                case ActionJumpBackward:
                    var bundle = new Bundle();
                    bundle.PutString("CustomActionSource", "Notification");
                    var controlsJump = TransportControls;
                    controlsJump.MatchSome(controls => controls.SendCustomAction(action, bundle));
                    break;
            }
        }

        // State is a flag set: a set Skipping bit ends skipping first; otherwise Playing pauses
        // and every other state plays.
        private void HandleTogglePlayback()
        {
            if ((_playbackService.State & PlayerState.Skipping) != 0)
            {
                _playbackService.StopSkipping();
            }
            else if (_playbackService.State == PlayerState.Playing)
            {
                var controlsPause = TransportControls;
                controlsPause.MatchSome(controls => controls.Pause());
            }
            else
            {
                var controlsPlay = TransportControls;
                controlsPlay.MatchSome(controls => controls.Play());
            }
        }

        // Does nothing when already playing; otherwise sends Play through the transport controls.
        private void HandlePlay()
        {
            if (_playbackService.IsPlaying())
            {
                return;
            }

            var controlsPlay = TransportControls;
            controlsPlay.MatchSome(controls => controls.Play());
        }

        private void HandlePrevious()
        {
            var controlsPrevious = TransportControls;
            controlsPrevious.MatchSome(controls => controls.SkipToPrevious());
        }

        private void HandleNext()
        {
            var controlsNext = TransportControls;
            controlsNext.MatchSome(controls => controls.SkipToNext());
        }

        // Clears any previous observation and then either observes at once, when no publication is
        // given or the service already holds it, or loads the publication first.
        private void StartObserve(
            ServiceAction serviceAction,
            Option<System.Action> continuation)
        {
            this.LogDebug($"{nameof(StartObserve)}");
            _playbackSubscriptions.Clear();

            serviceAction.DocumentId
                .Match(
                    publicationId =>
                    {
                        var isInitializedWithPublication = _playbackService.IsInitializedWith(publicationId);
                        if (isInitializedWithPublication)
                        {
                            ObservePlayback();
                            continuation.MatchSome(action => action());
                        }
                        else
                        {
                            InitPlayback(publicationId, continuation);
                        }
                    },
                    () =>
                    {
                        ObservePlayback();
                        continuation.MatchSome(action => action());
                    });
        }

        // Loads the publication and prepares the player: an ebook plays its linked audiobook when
        // one exists, otherwise its own id; the chain restores the saved file and offset before
        // observing and running the continuation.
        private void InitPlayback(
            Guid id,
            Option<System.Action> continuation)
        {
            var publicationOption = _realmFactory
                .GetById<IPublication>(RealmHolder.Instance, id);
            // An unknown id stops the service, since no playback can start.
            if (!publicationOption.HasValue)
            {
                this.LogDebug($"{nameof(InitPlayback)} - publication {id} not found");
                StopSelf();
                return;
            }

            var publication = publicationOption.ValueOrFailure();
            var audioId = publication.IsEbook
                ? ((IEbook)publication).LinkedAudiobook
                    .Map(p => p.LocalId)
                    .ValueOr(id)
                : id;
            var audioContentService = IoCContainer.Instance.Resolve<IAudioContentService>();

            _playbackService.InitializeBooksInfo(id, audioId)
                .SelectMany(_ => audioContentService.CreateAudioList(id, audioId))
                .Select(audioList => _playbackService.CurrentAudioPosition
                    .Match(
                        position =>
                        {
                            // For example, with a saved Mp3FileIndex of 3 and current file 1, the
                            // file numbered 3 becomes current; if no file has that number, the
                            // current one stays.
                            if (audioList.CurrentAudioFile.Number != position.Mp3FileIndex)
                                audioList.ChangeAudioFile(audioList.AudioFiles.FirstOrDefault(x => x.Number == position.Mp3FileIndex) ?? audioList.CurrentAudioFile);
                            return audioList;
                        },
                        () => audioList))
                .SelectMany(audioList => _playbackService.InitializeAudioList(audioList))
                .SelectMany(
                    _ =>
                    {
                        // Seeks to the saved offset in the saved file; with no saved position the
                        // chain continues with Unit.
                        var cPos = _playbackService.CurrentAudioPosition;
                        return cPos.Match(
                            position => _playbackService.ChangePosition(position.Mp3FileIndex, position.SecondsOffset),
                            () => Observable.Return(Unit.Default));
                    }) 
                .RunInTaskObserveOnUI()
                .Subscribe(
                    _ =>
                    {
                        this.LogDebug("init player success");
                        ObservePlayback();
                        continuation.MatchSome(action => action());
                    },
                    (System.Exception e) =>
                    {
                        // Any failure in the chain is reported and the service stops.
                        this.LogReport(e, "unable to init player");
                        StopSelf();
                    });
        }

        // Loads the cover if none is held, then subscribes to throttled state changes, taken only
        // while a current audio file exists, and to changes of the current file, which refresh the
        // notification only while in the foreground.
        private void ObservePlayback()
        {
            _albumArt.MatchNone(UpdateCover);

            _playbackService
                .StateChangeStream
                .Where(_ => _playbackService.CurrentAudioFile.HasValue)
                .Throttle(PlaybackStateInterval)
                .ObserveOnUI()
                .Subscribe(
                    _ => OnPlaybackStateChanged())
                .DisposeWith(_playbackSubscriptions);

            // With no audio list, Disposable.Empty is still added, so IsObservingPlayback becomes
            // true.
            _playbackService.CurrentAudioList
                .Map(
                    audioList => audioList
                        .ObserveForChange(al => al.CurrentAudioFile, true)
                        .ObserveOnTask()
                        .Where(_ => _isInForeground)
                        .Subscribe(_ => { UpdateNotification(); }))
                .ValueOr(() => Disposable.Empty)
                .DisposeWith(_playbackSubscriptions);
        }

        // Reacts to a settled playback state: reports faults, and updates the session state,
        // notification, cover, metadata and shutdown timer depending on playing and foreground
        // status.
        private void OnPlaybackStateChanged()
        {
            this.LogDebug(
                $"{nameof(OnPlaybackStateChanged)} StateChangeStream subscription handler. Playback service state: {_playbackService.State}, isPlaying: {_playbackService.IsPlaying()}, isInForeground: {_isInForeground}.");

            if (!IsObservingPlayback)
            {
                _albumArt.MatchNone(UpdateCover);
            }

            // A fault during a content switch returns without any further update.
            if (_playbackService.State == PlayerState.Faulted)
            {
                if (_isSwitchingAudioContent)
                {
                    return;
                }

                AudioMediaEvents.OpenMediaError.Publish(StringResources.CarPlay_CantPlay);
            }

            // Playing ends a pending switch, refreshes the notification when in the foreground or
            // loads the cover otherwise, and cancels the shutdown timer.
            if (_playbackService.IsPlaying())
            {
                if (_isSwitchingAudioContent)
                {
                    AfterSwitchingAudioContent();
                }

                if (_isInForeground)
                {
                    UpdateNotification();
                }
                else
                {
                    _albumArt.MatchNone(UpdateCover);
                }

                UpdatePlaybackState(PlaybackStateCompat.StatePlaying);
                StopShutdownTimer();
            }
            else
            {
                // Outside the foreground, the notification and metadata are refreshed but no
                // paused state is published and no shutdown timer starts.
                if (!_isInForeground)
                {
                    _albumArt.MatchNone(UpdateCover);
                    UpdateNotification();
                    UpdateMetadata();
                    return;
                }

                // In the foreground, a stop of playback publishes Paused and starts the 30-second
                // shutdown timer.
                UpdatePlaybackState(PlaybackStateCompat.StatePaused);
                UpdateNotification();
                StartShutdownTimer();
            }

            UpdateMetadata();
        }

        private void StopShutdownTimer()
        {
            this.LogDebug($"{nameof(StopShutdownTimer)}");
            _shutdownTimerSubscription.Disposable = Disposable.Empty;
        }

        // Replaces any running timer, so each pause restarts the 30-second count.
        private void StartShutdownTimer()
        {
            this.LogDebug($"{nameof(StartShutdownTimer)}");
            _shutdownTimerSubscription.Disposable = Observable
                .Timer(TimeSpan.FromSeconds(ShutdownTimerIntervalInSeconds))
                .ObserveOnUI()
                .Subscribe(_ => OnShutdownTimerTick());
        }

        // Stops the playback service only if it is still not playing; the service itself is not
        // stopped here.
        private void OnShutdownTimerTick()
        {
            this.LogDebug($"{nameof(OnShutdownTimerTick)}");

            if (_playbackService.IsPlaying())
            {
                return;
            }

            _playbackService.Stop();
        }

        // Cancels the timer, frees the covers, drops the observation, leaves the foreground, which
        // also drops audio focus and removes the notification, and stops the service.
        private void StopObserve()
        {
            this.LogDebug($"{nameof(StopObserve)} isInForeground: {_isInForeground}.");

            _shutdownTimerSubscription.Disposable = Disposable.Empty;
            ClearBitmapResources();
            _playbackSubscriptions.Clear();
            StopForeground();
            StopSelf();
        }

        // Recycle frees the native pixel memory before Dispose releases the managed wrapper;
        // resetting to None makes later observers reload the cover.
        private void ClearBitmapResources()
        {
            _albumArt.MatchSome(cover =>
            {
                cover.Recycle();
                cover.Dispose();
            });
            _albumArt = Option.None<Bitmap>();

            _smallAlbumArt.MatchSome(cover =>
            {
                cover.Recycle();
                cover.Dispose();
            });
            _smallAlbumArt = Option.None<Bitmap>();
        }

        // Decodes the local cover when the cover info has a large cover; otherwise waits for a
        // temporary download whose URL equals the current sample's cover URI and then retries.
        private void UpdateCover()
        {
            this.LogDebug($"{nameof(UpdateCover)}");
            var coverInfo = GetCoverInfo();

            coverInfo.LargeCover
                .Match(
                    _ => LoadLocalCover(coverInfo),
                    () =>
                    {
                        _loadCoverSubscription.Disposable = _tempFileDownloadService.DownloadedStream
                            .Where(request => _playbackService.CurrentSample
                                .Map(s => s.CoverUri.ToString() == request.DownloadUrl)
                                .ValueOr(false))
                            .Subscribe(
                                _ => UpdateCover());
                    });
        }

        // Frees the old bitmaps, decodes on a task and stores copies on the UI thread; when
        // neither cover decodes, it waits for the matching download as UpdateCover does.
        private void LoadLocalCover(PlaybackCoverInfo coverInfo)
        {
            ClearBitmapResources();
            _loadCoverSubscription.Disposable = DecodeCovers(coverInfo)
                .RunInTaskObserveOnUI()
                .Subscribe(
                    covers =>
                    {
                        var coversLoaded = false;

                        covers.Large.MatchSome(
                            cover =>
                            {
                                // Keeps a mutable copy of the decoded bitmap in the same config.
                                _albumArt = Option.Some(cover.Copy(cover.GetConfig(), true));
                                coversLoaded = true;
                            });

                        covers.Small.MatchSome(
                            cover =>
                            {
                                _smallAlbumArt = Option.Some(cover.Copy(cover.GetConfig(), true));
                                coversLoaded = true;
                            });
                        
                        if (coversLoaded)
                        {
                            UpdateMetadata();
                            UpdateNotification();
                        }
                        else
                        {
                            _loadCoverSubscription.Disposable = _tempFileDownloadService.DownloadedStream
                                .Where(request => _playbackService.CurrentSample
                                    .Map(s => s.CoverUri.ToString() == request.DownloadUrl)
                                    .ValueOr(false))
                                .Subscribe(
                                    _ => UpdateCover());
                        }
                    },
                    OnError);
        }

        // Decodes both covers in RGB_565, which uses 2 bytes per pixel instead of 4, so a 600 by
        // 600 cover takes 720,000 bytes rather than 1,440,000; a decode that returns null gives
        // None.
        private IObservable<(Option<Bitmap> Large, Option<Bitmap> Small)> DecodeCovers(PlaybackCoverInfo coverInfo)
        {
            return ObservableFactory.CreateSingle(
                () =>
                {
                    var options = new BitmapFactory.Options
                    {
                        InPreferredConfig = Bitmap.Config.Rgb565
                    };

                    Option<Bitmap> large = coverInfo.LargeCover.FlatMap(cover =>
                        BitmapFactory.DecodeFile(cover.Path, options).SomeNotNull());

                    Option<Bitmap> small = coverInfo.SmallCover.FlatMap(cover =>
                        BitmapFactory.DecodeFile(cover.Path, options).SomeNotNull());

                    return (large, small);
                });
        }

        // Errors from cover decoding are only logged.
        private void OnError(System.Exception e)
        {
            this.LogWarning(nameof(AudioService), e);
        }

        private PlaybackCoverInfo GetCoverInfo()
        {
            return _coverLoader.LoadCoverInfo(_playbackService);
        }

        // The setter is applied to the session option and then to the built state, so it takes
        // effect only when both hold values.
        private void UpdatePlaybackState(int state)
        {
            this.LogDebug($"UpdatePlaybackState state: {state}.");
            Option.Some(
                    new System.Action<MediaSessionCompat, PlaybackStateCompat>(
                        (session, playbackState) => session.SetPlaybackState(playbackState)).ToFunc())
                .Apply(_mediaSession)
                .Apply(_playbackStateBuilder.Build(_playbackService, state));
        }

        // With an audio list, the album is the current file's title and the title is the list's;
        // otherwise only the current file's title is used. A file of 1830 seconds gets a duration
        // of 1,830,000 ms.
        private void UpdateMetadata()
        {
            _mediaSession.MatchSome(session =>
            {
                _playbackService.CurrentAudioList.Match(audioList =>
                {
                    var metadataBuilder = new MediaMetadataCompat.Builder();
                    metadataBuilder.PutString(MediaMetadataCompat.MetadataKeyAlbum, audioList.CurrentAudioFile.Title);
                    metadataBuilder.PutString(MediaMetadataCompat.MetadataKeyTitle, audioList.Title);
                    metadataBuilder.PutLong(MediaMetadataCompat.MetadataKeyDuration,
                        (long)TimeSpan.FromSeconds(audioList.CurrentAudioFile.LengthInSeconds).TotalMilliseconds);

                    _albumArt.MatchSome(cover =>
                    {
                        metadataBuilder.PutBitmap(MediaMetadataCompat.MetadataKeyArt, cover);
                    });

                    session.SetMetadata(metadataBuilder.Build());
                }, () =>
                {
                    var audioFileOption = _playbackService.CurrentAudioFile;
                    audioFileOption.MatchSome(audioFile =>
                    {
                        var metadataBuilder = new MediaMetadataCompat.Builder();
                        metadataBuilder.PutString(MediaMetadataCompat.MetadataKeyTitle, audioFile.Title);
                        metadataBuilder.PutLong(MediaMetadataCompat.MetadataKeyDuration,
                            (long)TimeSpan.FromSeconds(audioFile.LengthInSeconds).TotalMilliseconds);

                        _albumArt.MatchSome(cover =>
                        {
                            metadataBuilder.PutBitmap(MediaMetadataCompat.MetadataKeyArt, cover);
                        });

                        session.SetMetadata(metadataBuilder.Build());
                    });
                });
            });
        }

        // Notifies with the same id that StartForeground uses, so the foreground notification is
        // replaced in place.
        private void UpdateNotification()
        {
            var notification = BuildNotification();
            ((NotificationManager)GetSystemService(NotificationService))
                .SomeNotNull()
                .MatchSome(notificationManager => notificationManager.Notify(7, notification));
        }

        // Builds the notification outside the lock, then marks the service as in the foreground
        // and promotes it under the lock.
        private void StartForeground()
        {
            this.LogDebug($"{nameof(StartForeground)} isInForeground: {_isInForeground}.");
            var notification = BuildNotification();

            lock (_foregroundSync)
            {
                _isInForeground = true;
                this.LogDebug($"{nameof(StartForeground)} upgrading to foreground service");
                StartForeground(7, notification);
            }
        }

        // Drops audio focus only when the playback service has been resolved; StopForeground(true)
        // also removes the notification.
        private void StopForeground()
        {
            this.LogDebug($"{nameof(StopForeground)} isInForeground: {_isInForeground}.");

            lock (_foregroundSync)
            {
                _isInForeground = false;
                this.LogDebug($"Stopping foreground");

                _playbackService.SomeNotNull().MatchSome(
                    playback => playback.DropAudioFocus());

                StopForeground(true);
            }
        }

        // Builds the media notification when the session exists and the builder returns one, with
        // the small cover preferred over the large; otherwise it returns a placeholder on the
        // "ralmetra_playback" channel and starts the closing timer.
        private Notification BuildNotification()
        {
            this.LogDebug($"{nameof(BuildNotification)}");

            return _mediaSession
                .FlatMap(
                    session => _audioNotificationBuilder.BuildAudioNotification(
                        session.SessionToken, _smallAlbumArt.Else(_albumArt), _playbackService))
                .Map(notification =>
                {
                    // A real notification replaces the placeholder, so its closing timer ends.
                    _closeNotificationSubscription.Disposable = Disposable.Empty;
                    return notification;
                })
                .ValueOr(
                    () =>
                    {
                        this.LogDebug($"{nameof(BuildNotification)} - starting closing timer");
                        _actionWasReceived = false;
                        // The placeholder is removed after 5 s unless a start command or a real
                        // notification arrived in the meantime. OnStartCommand disposes this timer
                        // and sets _actionWasReceived.
                        _closeNotificationSubscription.Disposable =
                            Observable.Timer(CloseNotificationTimer)
                                .Where(_ => !_actionWasReceived)
                                .ObserveOnUI()
                                .Subscribe(
                                    _ =>
                                    {
                                        this.LogDebug($"{nameof(BuildNotification)} - closing timer tick");
                                        StopForeground();
                                    });
                        return NotificationHelper.BuildEmptyNotification(this, "ralmetra_playback");
                    });
        }

        // Drops the playback subscriptions and timers first, then the browser subscriptions, and
        // releases the session last.
        public override void OnDestroy()
        {
            this.LogDebug($"{nameof(OnDestroy)}");
            DisposeSubscriptionsInAudioService();
            ReleaseAudioBrowser();
            ReleaseMediaSession();
            base.OnDestroy();
        }

        // The session is released before it is disposed; the controller and browser are cleared,
        // the browser disconnecting first, and the published token is disposed last.
        private void ReleaseMediaSession()
        {
            this.LogDebug($"{nameof(ReleaseMediaSession)}");
            
            _mediaSession.MatchSome(session =>
            {
                session.Release();
                session.Dispose();
            });
            _mediaSession = Option.None<MediaSessionCompat>();

            _mediaController.Dispose();
            _mediaController = Option.None<MediaControllerCompat>();

            _mediaBrowser.MatchSome(m =>
            {
                m.Disconnect();
                m.Dispose();
            });
            _mediaBrowser = Option.None<MediaBrowserCompat>();

            SessionToken.SomeNotNull().MatchSome(
                token => token.Dispose());
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
            // Subscriptions are dropped before stopping, so the state changes that follow do not
            // trigger updates.
            DisposeSubscriptionsInAudioService();
            // Before PostAppInit there is no playback service, so the service stops itself
            // directly. Otherwise StopAndClear is called and the service is then torn down
            // through StopObserve.
            _playbackService.SomeNotNull().Match(
                service =>
                {
                    service.StopAndClear();
                    StopObserve();
                },
                StopObserve);
        }

        // Shared by OnDestroy and OnTaskRemoved.
        private void DisposeSubscriptionsInAudioService()
        {
            // Clearing the composite leaves it reusable, so observation can start again later.
            // _loadCoverSubscription is also cancelled here, so a pending cover retry ends, and so
            // is the placeholder's closing timer.
            _playbackSubscriptions.Clear();
            _shutdownTimerSubscription.Disposable = Disposable.Empty;
            _loadCoverSubscription.Disposable = Disposable.Empty;
            _playbackSpeedSubscription.Disposable = Disposable.Empty;
            _closeNotificationSubscription.Disposable = Disposable.Empty;
        }

        // Set by the session callback just before a publication is opened; cleared on the first
        // Playing state.
        private void BeforeSwitchingAudioContent()
        {
            _isSwitchingAudioContent = true;
        }
        
        private void AfterSwitchingAudioContent()
        {
            _isSwitchingAudioContent = false;
        }

        // Receives session commands, from the service's own transport controls, media buttons and
        // external controllers, forwards them to the playback service and publishes analytics
        // events.
        private class MediaSessionCallback : MediaSessionCompat.Callback
        {
            public const string CustomActionSource = "CustomActionSource";
            private readonly AudioService _service;
            private readonly IAppIniter _appIniter;
            private readonly IRalmetraPlaybackService _playbackService;
            private readonly IRealmFactory _realmFactory;
            private readonly IMediaPublicationOpenHandler _mediaPublicationOpenHandler;
            private readonly ISettingsReader _settingsReader;
            private readonly IPlaybackSearchService _playbackSearchService;

            public MediaSessionCallback(
                AudioService service,
                IAppIniter appIniter,
                IRalmetraPlaybackService playbackService,
                IRealmFactory realmFactory,
                IMediaPublicationOpenHandler mediaPublicationOpenHandler,
                ISettingsReader settingsReader,
                IPlaybackSearchService playbackSearchService)
            {
                // Every dependency is required; a null one throws ArgumentNullException.
                _service = service ?? throw new System.ArgumentNullException(nameof(service));
                _appIniter = appIniter ?? throw new System.ArgumentNullException(nameof(appIniter));
                _playbackService = playbackService ?? throw new System.ArgumentNullException(nameof(playbackService));
                _realmFactory = realmFactory ?? throw new System.ArgumentNullException(nameof(realmFactory));
                _mediaPublicationOpenHandler = mediaPublicationOpenHandler ?? throw new System.ArgumentNullException(
                    nameof(mediaPublicationOpenHandler));
                _settingsReader = settingsReader ?? throw new System.ArgumentNullException(nameof(settingsReader));
                _playbackSearchService =
                    playbackSearchService ?? throw new System.ArgumentNullException(nameof(playbackSearchService));
            }

            /// <summary>
            /// Media ids are publication Guids; before initialization, and for an id that is not a
            /// Guid, the request is ignored.
            /// </summary>
            public override void OnPlayFromMediaId(string mediaId, Bundle extras)
            {
                base.OnPlayFromMediaId(mediaId, extras);

                if (!_appIniter.IsAppInitialized)
                {
                    return;
                }
                
                mediaId.SomeNotNull().MatchSome(
                    id =>
                    {
                        if (Guid.TryParse(id, out var publicationId))
                        {
                            OpenAudio(publicationId);
                        }
                    });
            }

            /// <summary>
            /// Looks up the publication in a repository scope; an unknown id is ignored.
            /// </summary>
            private void OpenAudio(Guid publicationId)
            {
                _realmFactory.UseRepository<IPublicationRepository>(repo =>
                {
                    var publicationOption = repo.GetPublicationById(publicationId);
                    if (!publicationOption.HasValue)
                    {
                        return;
                    }

                    var publication = publicationOption.ValueOrFailure();
                    var status = _mediaPublicationOpenHandler.GetPublicationStatus(publication);

                    // Only a publication with CanBeOpened status is opened. Any other status is reported as
                    // a session error through OpenMediaError.
                    if (status == CarPublicationStatus.CanBeOpened)
                    {
                        // Marks the switch before opening, so a fault or chapter change while the
                        // new content loads is not published.
                        _service.BeforeSwitchingAudioContent();
                        _mediaPublicationOpenHandler.OpenPublication(publication)
                            .ObserveOnUI()
                            .Subscribe();
                    }
                    else
                    {
                        AudioMediaEvents.OpenMediaError.Publish(status.ToErrorMessage());
                    }
                });
            }

            /// <summary>
            /// Returns early only when the app is not initialized and the player is faulted
            /// together; otherwise Play is subscribed without waiting for its result.
            /// </summary>
            public override void OnPlay()
            {
                this.LogDebug($"{nameof(OnPlay)}");
                base.OnPlay();
                if (!_appIniter.IsAppInitialized &&
                    _playbackService.State == PlayerState.Faulted)
                {
                    return;
                }

                _playbackService.Play().Subscribe();
                
                AnalyticsEvents.PlayerPlayRequested.Publish("MediaSession", GetAudiobookTitle());
            }

            public override void OnPause()
            {
                this.LogDebug($"{nameof(OnPause)}");
                base.OnPause();
                // Pausing goes through PauseAndSync on the playback service.
                _playbackService.PauseAndSync();

                AnalyticsEvents.PlayerPauseRequested.Publish("MediaSession", GetAudiobookTitle());
            }

            public override void OnSkipToNext()
            {
                this.LogDebug($"{nameof(OnSkipToNext)}");
                base.OnSkipToNext();
                // A skip request moves to the next file in the playback service.
                _playbackService.RequestNextFile();

                AnalyticsEvents.PlayerNextChapterRequested.Publish("MediaSession", GetAudiobookTitle());
            }

            /// <summary>
            /// Next and previous keys from a media device are turned into jump actions with source
            /// "MediaDevice" instead of file skips; other keys and events go to the base handler.
            /// </summary>
            public override bool OnMediaButtonEvent(Intent mediaButtonEvent)
            {
                this.LogDebug($"{nameof(OnMediaButtonEvent)}");

                var keyEvent = mediaButtonEvent.GetParcelableExtra(Intent.ExtraKeyEvent) as KeyEvent;
                if (keyEvent == null || keyEvent.Action != 0)
                {
                    return base.OnMediaButtonEvent(mediaButtonEvent);
                }

                var bundle = new Bundle();
                bundle.PutString(CustomActionSource, "MediaDevice");

                switch (keyEvent.KeyCode)
                {
                    case Keycode.MediaNext:
                        OnCustomAction(ActionJumpForward, bundle);
                        return true;
                    case Keycode.MediaPrevious:
                        OnCustomAction(ActionJumpBackward, bundle);
                        return true;
                    default:
                        return base.OnMediaButtonEvent(mediaButtonEvent);
                }
            }

            public override void OnSkipToPrevious()
            {
                this.LogDebug($"{nameof(OnSkipToPrevious)}");
                base.OnSkipToPrevious();
                // A skip request moves to the previous file in the playback service.
                _playbackService.RequestPreviousFile();

                AnalyticsEvents.PlayerPreviousChapterRequested.Publish("MediaSession", GetAudiobookTitle());
            }

            public override void OnStop()
            {
                this.LogDebug($"{nameof(OnStop)}");
                base.OnStop();
                // Stops the playback service; leaving the foreground is handled by StopObserve.
                _playbackService.Stop();
            }

            /// <summary>
            /// Source comes from the extras and defaults to "MediaSession". A SkipTimeForward of 30
            /// jumps 30 seconds; when not playing afterwards, the paused state, metadata and
            /// notification are refreshed directly so the jump shows.
            /// </summary>
            public override void OnCustomAction(string action, Bundle? extras)
            {
                var source = extras.SomeNotNull()
                    .FlatMap(bundle => bundle.GetString(CustomActionSource, "MediaSession").SomeNotNull())
                    .ValueOr("MediaSession");

                switch (action)
                {
                    case ActionJumpForward:
                    {
                        var skipTimeForward = _settingsReader.GetSettings(audioSettings => audioSettings.SkipTimeForward);
                        _playbackService.JumpForward(TimeSpan.FromSeconds(skipTimeForward));

                        AnalyticsEvents.PlayerJumpForwardRequested.Publish(skipTimeForward, source);
                        break;
                    }
                    case ActionJumpBackward:
                    {
                        var skipTimeBack = _settingsReader.GetSettings(audioSettings => audioSettings.SkipTimeBack);
                        _playbackService.JumpBackward(TimeSpan.FromSeconds(skipTimeBack));

                        AnalyticsEvents.PlayerJumpBackwardRequested.Publish(skipTimeBack, source);
                        break;
                    }
                }

                base.OnCustomAction(action, extras);

                if (!_playbackService.IsPlaying())
                {
                    _service.UpdatePlaybackState(PlaybackStateCompat.StatePaused);
                    _service.UpdateMetadata();
                    _service.UpdateNotification();
                }
            }

            /// <summary>
            /// Only logs before calling the base handler.
            /// </summary>
            public override void OnPrepare()
            {
                this.LogDebug($"{nameof(OnPrepare)}");
                base.OnPrepare();
            }

            public override void OnPrepareFromSearch(string query, Bundle? extras)
            {
                this.LogDebug($"{nameof(OnPrepareFromSearch)} - query:{query}, extras:{extras}");
                base.OnPrepareFromSearch(query, extras);
            }

            /// <summary>
            /// Voice search: ignored before initialization; an empty query becomes None, the
            /// standard focus, artist and title extras refine the search, and a ready publication
            /// is opened through OpenAudio.
            /// </summary>
            public override void OnPlayFromSearch(string? query, Bundle? extras)
            {
                this.LogDebug($"{nameof(OnPlayFromSearch)} - query:{query}, extras:{extras}");
                base.OnPlayFromSearch(query, extras);

                if (!_appIniter.IsAppInitialized)
                {
                    this.LogDebug($"{nameof(OnPlayFromSearch)} - App is not initialized");
                    return;
                }

                AnalyticsEvents.VoiceCommandSearchStarted.Publish(query);

                var focus = extras?.GetString("android.intent.extra.focus").SomeNotNull() ?? Option.None<string>();
                var artist = extras?.GetString("android.intent.extra.artist").SomeNotNull() ?? Option.None<string>();
                var title = extras?.GetString("android.intent.extra.title").SomeNotNull() ?? Option.None<string>();

                _playbackSearchService
                    .SearchForReadyToPlayPublication(
                        query.SomeNotNull()
                            .Where(q => !string.IsNullOrEmpty(q)),
                        focus,
                        title,
                        artist)
                    .MatchSome(OpenAudio);
            }

            /// <summary>
            /// Returns the current audio list's title, or an empty string when there is none.
            /// </summary>
            private string GetAudiobookTitle()
            {
                return _playbackService.SomeNotNull()
                    .FlatMap(x => x.CurrentAudioList.Map(c => c.Title))
                    .ValueOr(string.Empty);
            }
        }

        // Watches the service's own browser connection: once connected the browser event
        // subscriptions start, and on failure or suspension they are released.
        private class AudioBrowseConnectionCallback : MediaBrowserCompat.ConnectionCallback
        {
            private readonly AudioService _audioService;

            public AudioBrowseConnectionCallback(AudioService audioService)
            {
                _audioService = audioService;
            }

            public override void OnConnected()
            {
                this.LogDebug($"{nameof(OnConnected)}");
                base.OnConnected();
                _audioService.InitAudioBrowser();
            }

            public override void OnConnectionFailed()
            {
                this.LogDebug($"{nameof(OnConnectionFailed)}");
                base.OnConnectionFailed();
                _audioService.ReleaseAudioBrowser();
            }

            public override void OnConnectionSuspended()
            {
                this.LogDebug($"{nameof(OnConnectionSuspended)}");
                base.OnConnectionSuspended();
                _audioService.ReleaseAudioBrowser();
            }
        }

        // Registered on the controller in InitMedia; it overrides nothing, so the controller's
        // events take no action here.
        private class MediaControllerCallback : MediaControllerCompat.Callback
        {
        }
    }
}
