/*
 * Android playback control on top of PlaybackService. It wraps the shared audio player with audio
 * focus handling, a becoming-noisy broadcast receiver and a Wi-Fi lock, and sends toggle, start,
 * stop and pause commands to AudioService as intents with action strings. Play and
 * PlayFromPosition request focus, register the receiver and take the lock before starting
 * playback; Pause and Stop undo these. Focus changes arrive on the nested listener, which updates
 * AudioFocusState and PlayOnFocusGain and then calls ConfigPlayerState to pause, duck or resume.
 * The noisy receiver asks AudioService to pause when headphones disconnect during playback.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Media;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Android.AudioPlayer.Services
{
    public class AndroidPlaybackService : PlaybackService
    {
        readonly Context _context;
        readonly AudioManager _audioManager;
        /// <summary>
        /// Created with WifiMode.Full so the Wi-Fi radio stays awake during playback; the IsHeld
        /// checks around Acquire and Release keep it to a single hold, because Android wifi locks
        /// are reference-counted by default.
        /// </summary>
        readonly WifiManager.WifiLock _wifiLock;

        readonly IntentFilter _audioNoisyIntentFilter = new IntentFilter(AudioManager.ActionAudioBecomingNoisy);
        readonly BroadcastReceiver _audioNoisyReceiver;
        /// <summary>
        /// Guards against registering twice and against unregistering a receiver that isn't
        /// registered, which Context.UnregisterReceiver rejects with an exception.
        /// </summary>
        volatile bool _audioNoisyReceiverRegistered;

        readonly AudioFocusChangeListener _audioFocusChangeListener;
        /// <summary>
        /// Kept so that GiveUpAudioFocus on API 26+ abandons the same request object that was
        /// granted.
        /// </summary>
        AudioFocusRequestClass _audioFocusRequest;

        /// <summary>
        /// Uses the runtime type, so subclasses log under their own name.
        /// </summary>
        protected string Tag => GetType().ToString();

        public AndroidPlaybackService(Context context, ILogService logService, IAudioPlayerService audioPlayer, IScheduleProvider scheduleProvider)
            : base(logService, audioPlayer, scheduleProvider)
        {
            _context = context;
            _audioManager = (AudioManager)_context.GetSystemService(Context.AudioService);

            // LogService comes from the base class, which the base constructor has already set by
            // this point.
            _audioNoisyReceiver = new AudioNoisyReceiver(LogService, this);
            _audioFocusChangeListener = new AudioFocusChangeListener(this, LogService);

            _wifiLock = ((WifiManager) _context.GetSystemService(Context.WifiService)).CreateWifiLock(WifiMode.Full,
                "androidPlaybackService_wifi_lock");
        }

        protected AudioFocusState AudioFocusState { get; private set; }

        /// <summary>
        /// Set when playback should start or resume the next time ConfigPlayerState takes its
        /// non-paused branch; cleared once that branch starts the player.
        /// </summary>
        protected bool PlayOnFocusGain { get; private set; }

        public override IObservable<Unit> Play()
        {
            // Observable.Create defers the work until subscription, so nothing happens until the
            // caller subscribes, and each subscription repeats the steps and emits one Unit.
            return Observable.Create<Unit>((obs) =>
            {
                PlayOnFocusGain = true;
                TryToGetAudioFocus();
                RegisterAudioNoisyReceiver();
                AquireWifiLock();

                // Decides from the focus state just obtained: with focus it sets normal volume and
                // starts the player, because PlayOnFocusGain is now true.
                ConfigPlayerState();

                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public override void Pause()
        {
            // The Wi-Fi lock is released only if the player was actually playing, but the noisy
            // receiver is unregistered in either case.
            if (AudioPlayer.IsPlaying())
            {
                AudioPlayer.Pause();
                ReleaseResources();
            }
            UnregisterAudioNoisyReceiver();
        }

        void ReleaseResources()
        {
            LogService.Debug(Tag, "ReleaseResources");
            ReleaseWifiLock();
        }

        void AquireWifiLock()
        {
            if (!_wifiLock.IsHeld)
                _wifiLock.Acquire();
        }

        void ReleaseWifiLock()
        {
            if (_wifiLock.IsHeld)
                _wifiLock.Release();
        }

        void RegisterAudioNoisyReceiver()
        {
            if (!_audioNoisyReceiverRegistered)
            {
                _context.RegisterReceiver(_audioNoisyReceiver, _audioNoisyIntentFilter);
                _audioNoisyReceiverRegistered = true;
            }
        }

        void UnregisterAudioNoisyReceiver()
        {
            if (_audioNoisyReceiverRegistered)
            {
                _context.UnregisterReceiver(_audioNoisyReceiver);
                _audioNoisyReceiverRegistered = false;
            }
        }

        void TryToGetAudioFocus()
        {
            LogService.Debug(Tag, "TryToGetAudioFocus");
            if (AudioFocusState != AudioFocusState.AudioFocused)
            {
                // With delayed focus gain disabled, the result is either Granted or Failed; on
                // Failed AudioFocusState keeps its previous value.
                AudioFocusRequest result;
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var playbackAttributes = new AudioAttributes.Builder()
                        .SetContentType(AudioContentType.Speech)
                        .SetUsage(AudioUsageKind.Media)
                        .Build();


                    _audioFocusRequest = new AudioFocusRequestClass.Builder(AudioFocus.Gain)
                        .SetOnAudioFocusChangeListener(_audioFocusChangeListener)
                        .SetAcceptsDelayedFocusGain(false)
                        .SetWillPauseWhenDucked(true)
                        .SetAudioAttributes(playbackAttributes)
                        .Build();

                    result = _audioManager.RequestAudioFocus(_audioFocusRequest);

                }
                else
                {
                    result = _audioManager.RequestAudioFocus(_audioFocusChangeListener,
                        Stream.Music, AudioFocus.Gain);
                }

                if (result == AudioFocusRequest.Granted)
                {

                    AudioFocusState = AudioFocusState.AudioFocused;
                }
            }
        }

        protected virtual void GiveUpAudioFocus(GiveUpAudioFocusReason reason)
        {
            LogService.Debug(Tag, "GiveUpAudioFocus");
            // Does nothing unless focus is held, and marks focus as lost only when the system
            // confirms the abandon.
            if (AudioFocusState == AudioFocusState.AudioFocused)
            {
                AudioFocusRequest result;
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    result = _audioManager.AbandonAudioFocusRequest(_audioFocusRequest);
                }
                else
                {
                    result = _audioManager.AbandonAudioFocus(_audioFocusChangeListener);
                }
                if (result == AudioFocusRequest.Granted)
                {
                    AudioFocusState = AudioFocusState.AudioNoFocusNoDuck;
                }
            }
        }

        public override void Stop()
        {
            // Focus, receiver and lock are released before the player is stopped.
            GiveUpAudioFocus(GiveUpAudioFocusReason.Stop);
            UnregisterAudioNoisyReceiver();
            ReleaseResources();
            AudioPlayer.Stop();
        }

        public override void StopAndClear()
        {
            // The service is told to stop first, then local resources are released and the
            // player's queue is cleared.
            StopAudioService();
            Stop();
            AudioPlayer.StopAndClear();
        }

        public override void PlayFromPosition(int chapterNumber, int position)
        {
            PlayOnFocusGain = true;
            TryToGetAudioFocus();
            RegisterAudioNoisyReceiver();
            AquireWifiLock();

            AudioPlayer.PlayFromPosition(chapterNumber, position);
        }

        public override void TogglePlaybackState(IAudioListModel audioList)
        {
            // A null list is ignored and no intent is sent.
            if (audioList == null)
                return;

            // Built up front so the same intent can be sent from the deferred callback below.
            var serviceIntent = new Intent(_context, typeof(AudioService));
            serviceIntent.SetAction("action_toggle_playback");

            // While the player is still loading, the list is initialised first and the toggle is
            // sent after that completes on the UI scheduler. The toggle is skipped if the state is
            // still NotInitialized at that point.
            if(AudioPlayer.State == PlayerState.NotInitialized)
            {
                InitializeAudioList(audioList)
                    .SubscribeOn(ScheduleProvider.TaskPool)
                    .ObserveOn(ScheduleProvider.UiScheduler)
                    .Subscribe((x) =>
                    {
                        if (State == PlayerState.NotInitialized)
                            return;

                        _context.StartService(serviceIntent);
                    });
                return;
            }


            _context.StartService(serviceIntent);
        }

        public override void StopAudioService()
        {
            var intent = new Intent(_context, typeof(AudioService));
            intent.SetAction("action_stop_service");
            _context.StartService(intent);
        }

        public override void StartAudioService()
        {
            LogService.LogEvent(Tag, $"StartAudioService Start");
            var intent = new Intent(_context, typeof(AudioService));
            intent.SetAction("action_start_service");
            _context.StartService(intent);
        }

        public override void ReleaseResource()
        {
            ReleaseResources();
        }

        protected virtual void ConfigPlayerState()
        {
            // Example: LossTransient while playing sets AudioNoFocusNoDuck and PlayOnFocusGain, so
            // this branch pauses; a later Gain sets AudioFocused, the default branch restores
            // VolumeNormal, replays and clears the flag.
            switch (AudioFocusState)
            {
                case AudioFocusState.AudioNoFocusNoDuck:
                    // If we don't have audio focus and can't duck, we have to pause,
                    if (AudioPlayer.IsPlaying())
                    {
                        // Pause also releases the Wi-Fi lock and unregisters the noisy receiver;
                        // the resume path below takes them back.
                        Pause();
                    }

                    break;
                // Covers AudioFocused, AudioNoFocusCanDuck and any other state value; only CanDuck
                // lowers the volume to VolumeDuck.
                default:
                    AudioPlayer.SetVolume(AudioFocusState == AudioFocusState.AudioNoFocusCanDuck
                        ? VolumeDuck
                        : VolumeNormal);

                    // If we were playing when we lost focus, we need to resume playing.
                    if (PlayOnFocusGain && !AudioPlayer.IsPlaying())
                    {
                        RegisterAudioNoisyReceiver();
                        AquireWifiLock();
                        AudioPlayer.Play();
                        PlayOnFocusGain = false;
                    }

                    break;
            }
        }

        /// <summary>
        /// Reacts to the system's becoming-noisy broadcast, for example when headphones are
        /// unplugged.
        /// </summary>
        private class AudioNoisyReceiver : BroadcastReceiver
        {
            private readonly ILogService _logService;
            private readonly IPlaybackService _playbackService;

            private string Tag => GetType().FullName;

            public AudioNoisyReceiver(ILogService logService, IPlaybackService playbackService)
            {
                _logService = logService;
                _playbackService = playbackService;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Repeats the action check because OnReceive gets the raw intent from the system.
                if (AudioManager.ActionAudioBecomingNoisy.Equals(intent.Action))
                {
                    _logService.Debug(Tag, "Headphones disconnected.");

                    // Pauses through an action_pause intent to AudioService rather than calling
                    // Pause here, so the service handles the command.
                    if (_playbackService.IsPlaying())
                    {
                        var i = new Intent(context, typeof(AudioService));
                        i.SetAction("action_pause");
                        context.StartService(i);
                    }
                }
            }
        }

        /// <summary>
        /// Translates system focus callbacks into AudioFocusState and PlayOnFocusGain on the owning
        /// service, then lets ConfigPlayerState act on them.
        /// </summary>
        private class AudioFocusChangeListener : Java.Lang.Object, AudioManager.IOnAudioFocusChangeListener
        {
            private readonly AndroidPlaybackService _androidPlaybackService;
            private readonly ILogService _logService;

            private string Tag => GetType().ToString();

            public AudioFocusChangeListener(AndroidPlaybackService androidPlaybackService, ILogService logService)
            {
                _androidPlaybackService = androidPlaybackService;
                _logService = logService;
            }

            public void OnAudioFocusChange([GeneratedEnum] AudioFocus focusChange)
            {
                _logService.Debug(Tag, $"onAudioFocusChange. focusChange={focusChange}");

                if (focusChange == AudioFocus.Gain)
                {
                    _androidPlaybackService.AudioFocusState = AudioFocusState.AudioFocused;
                }
                else if (focusChange == AudioFocus.Loss
                         || focusChange == AudioFocus.LossTransient
                         || focusChange == AudioFocus.LossTransientCanDuck)
                {
                    // Example: LossTransientCanDuck gives AudioNoFocusCanDuck, so
                    // ConfigPlayerState lowers the volume to VolumeDuck and playback continues
                    // without setting PlayOnFocusGain.
                    var canDuck = focusChange == AudioFocus.LossTransientCanDuck;
                    _androidPlaybackService.AudioFocusState = canDuck
                        ? AudioFocusState.AudioNoFocusCanDuck
                        : AudioFocusState.AudioNoFocusNoDuck;

                    // If we are playing, we need to reset media player by calling configMediaPlayerState
                    // with mAudioFocus properly set.
                    if (_androidPlaybackService.IsPlaying() && !canDuck)
                    {
                        // Marks the pause coming from ConfigPlayerState as one to undo, so the
                        // player resumes when focus returns.
                        _androidPlaybackService.PlayOnFocusGain = true;
                    }
                }
                else
                {
                    _logService.Debug(Tag, $"onAudioFocusChange: Ignoring unsupported focusChange: {focusChange}");
                }

                // Runs for every callback, including unsupported ones, in which case it acts on
                // the unchanged focus state.
                _androidPlaybackService.ConfigPlayerState();
            }
        }

        /// <summary>
        /// Passed to GiveUpAudioFocus so overrides can tell why focus is being given up.
        /// </summary>
        protected enum GiveUpAudioFocusReason
        {
            Stop,
            Pause
        }
    }
}
