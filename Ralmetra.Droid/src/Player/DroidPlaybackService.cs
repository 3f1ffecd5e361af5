/*
 * Claims the Android resources that audio playback needs: starting play brings up a foreground
 * audio service, requests audio focus, registers a receiver that pauses when headphones are
 * unplugged, and holds a Wi-Fi lock, while pause and stop release them. The AudioFocusState
 * property is the shared state here: it is set when a focus request is granted or abandoned and by
 * the focus listener. The listener then calls ConfigPlayerState, which pauses, ducks or resumes
 * the player from that state and the PlayOnFocusGain flag. Bluetooth link and adapter broadcasts
 * go to a separate receiver that is registered only on demand.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Net.Wifi;
using AndroidX.Core.Content;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Player;
using Optional;

using static Ralmetra.Core.Utils.Client.ObservableFactory;

namespace Ralmetra.Droid.Player
{
    /// <summary>
    /// Android playback: audio focus, the noisy-audio receiver, the Wi-Fi lock, the foreground
    /// service and Bluetooth observation.
    /// </summary>
    public class DroidPlaybackService : RalmetraPlaybackService
    {
        readonly Context _context;
        readonly AudioManager _audioManager;
        /// <summary>
        /// Created once in the constructor and guarded by IsHeld on both acquire and release, so
        /// repeated play or pause calls leave it held at most once.
        /// </summary>
        readonly WifiManager.WifiLock _wifiLock;
        /// <summary>
        /// Matches only the becoming-noisy broadcast, which Android sends when audio output is
        /// about to move to the speaker, for example when wired headphones are unplugged.
        /// </summary>
        readonly IntentFilter _audioNoisyIntentFilter = new IntentFilter(AudioManager.ActionAudioBecomingNoisy);
        readonly BroadcastReceiver _audioNoisyReceiver;
        readonly BluetoothBroadcastReceiver _bluetoothBroadcastReceiver;
        readonly AudioFocusChangeListener _audioFocusChangeListener;
        /// <summary>
        /// Flags guard against registering or unregistering a receiver twice, which Android
        /// rejects.
        /// </summary>
        volatile bool _audioNoisyReceiverRegistered;
        volatile bool _isBluetoothBroadcastReceiverRegistered;
        /// <summary>
        /// Taken only by StartAudioService; StopAudioService runs without it.
        /// </summary>
        readonly object _serviceSync = new object(); 
        /// <summary>
        /// Empty until the first request on API 26 or later, then replaced on each new request;
        /// abandoning focus on those versions needs this same object.
        /// </summary>
        Option<AudioFocusRequestClass> _audioFocusRequest;

        public DroidPlaybackService(IContainer container) : base(container)
        {
            _context = container.Resolve<Context>();
            _audioManager = (AudioManager)_context.GetSystemService(Context.AudioService);
            // The receivers and listener are built once and reused, so each unregister call is
            // given the same instance that was registered.
            _audioNoisyReceiver = new AudioNoisyReceiver(LogService, this);
            _bluetoothBroadcastReceiver = new BluetoothBroadcastReceiver(container);
            _audioFocusChangeListener = new AudioFocusChangeListener(this, LogService);
            _wifiLock = ((WifiManager)_context.GetSystemService(Context.WifiService)).CreateWifiLock(WifiMode.Full, "androidPlaybackService_wifi_lock");
        }

        /// <summary>
        /// Written from the focus listener callback as well as from play and stop paths, and read
        /// by ConfigPlayerState to decide whether to pause, duck or resume.
        /// </summary>
        AudioFocusState AudioFocusState { get; set; }

        protected override IObservable<System.Reactive.Unit> OnPlay(bool wasFocusRegained)
        {
            this.LogDebug($"{nameof(OnPlay)} wasFocusRegained: {wasFocusRegained}.");
            // Focus, receiver and lock are claimed before playback starts; a regained focus
            // resumes directly instead of re-evaluating state.
            return CreateUnit(() =>
            {
                // As PlayFromPosition: the service stopped with another book starts for this one.
                StartAudioService();
                // ConfigPlayerState reads this flag: when focus is held and the player is not yet
                // playing, it calls ResumePlayback and then clears the flag.
                PlayOnFocusGain = true;
                TryToGetAudioFocus();
                RegisterAudioNoisyReceiver();
                AcquireWifiLock();
                if (!wasFocusRegained)
                {
                    ConfigPlayerState();
                }
                else
                {
                    AudioPlayer.Play();
                }
            });
        }

        protected override void OnPause()
        {
            // Resources are released only if something was playing, but the noisy receiver is
            // always unregistered.
            var isPlaying = AudioPlayer.IsPlaying();
            this.LogDebug($"{nameof(OnPause)} isPlaying: {isPlaying}.");
            if (isPlaying)
            {
                AudioPlayer.Pause();
                ReleaseResources();
            }
            UnRegisterAudioNoisyReceiver();
        }

        private void ReleaseResources()
        {
            LogService.Debug(this, $"{nameof(ReleaseResources)}");
            ReleaseWifiLock();
        }

        private void AcquireWifiLock()
        {
            // Android Wi-Fi locks are reference-counted by default, so without this check a second
            // acquire would need a second release before the lock is freed.
            if (!_wifiLock.IsHeld)
            {
                _wifiLock.Acquire();
            }
        }

        private void ReleaseWifiLock()
        {
            if (_wifiLock.IsHeld)
            {
                _wifiLock.Release();
            }
        }

        private void RegisterAudioNoisyReceiver()
        {
            if (_audioNoisyReceiverRegistered)
            {
                return;
            }
            _context.RegisterReceiver(_audioNoisyReceiver, _audioNoisyIntentFilter);
            _audioNoisyReceiverRegistered = true;
        }

        private void UnRegisterAudioNoisyReceiver()
        {
            if (_audioNoisyReceiverRegistered)
            {
                _context.UnregisterReceiver(_audioNoisyReceiver);
                _audioNoisyReceiverRegistered = false;
            }
        }

        private void TryToGetAudioFocus()
        {
            LogService.Debug(this, $"{nameof(TryToGetAudioFocus)}, audioFocusState: {AudioFocusState}.");
            // Requests focus only when not already held, so repeated play calls do not stack
            // requests.
            if (AudioFocusState != AudioFocusState.AudioFocused)
            {
                AudioFocusRequest result;
                // API 26 and later need an AudioFocusRequest object that must be kept for
                // abandoning focus later.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
                {
                    var audioAttributes = new AudioAttributes.Builder()
                        .SetContentType(AudioContentType.Speech)
                        .SetUsage(AudioUsageKind.Media)
                        .Build();
                    // With WillPauseWhenDucked set, the system reports LossTransientCanDuck to the
                    // listener instead of lowering the volume itself. With delayed gain refused,
                    // the result is either granted or failed.
                    _audioFocusRequest = new AudioFocusRequestClass.Builder(AudioFocus.Gain)
                        .SetOnAudioFocusChangeListener(_audioFocusChangeListener)
                        .SetAcceptsDelayedFocusGain(false)
                        .SetWillPauseWhenDucked(true)
                        .SetAudioAttributes(audioAttributes)
                        .Build()
                        .SomeNotNull();
                    // If Build gave null, the empty option maps to Failed and the state stays
                    // unfocused.
                    result = _audioFocusRequest
                        .Map(request => _audioManager.RequestAudioFocus(request))
                        .ValueOr(AudioFocusRequest.Failed);

                }
                else
                {
                    // Before API 26 focus is tied to the listener and the music stream, so
                    // abandoning later needs only the listener.
                    result = _audioManager.RequestAudioFocus(_audioFocusChangeListener,
                        global::Android.Media.Stream.Music,
                        AudioFocus.Gain);
                }

                // A failed or delayed request leaves the state unchanged, so playback
                // configuration sees no focus.
                if (result == AudioFocusRequest.Granted)
                {
                    AudioFocusState = AudioFocusState.AudioFocused;
                }
            }
        }

        protected void GiveUpAudioFocus(GiveUpAudioFocusReason reason)
        {
            this.LogDebug($"{nameof(GiveUpAudioFocus)} reason: {reason}.");
            InternalGiveUpAudioFocus();
            // Positions are sent only when focus was actually dropped and the reason is not a
            // pause.
            if (AudioFocusState == AudioFocusState.AudioNoFocusNoDuck
                && reason != GiveUpAudioFocusReason.Pause)
            {
                PlayingInfo.MatchSome(info =>
                {
                    // For example, if Item2 is 120 and Item1 is 100, 120 is sent first and then
                    // 100; if both are 120, only one send happens.
                    PositionSyncService.SendPosition(info.Item2, BookPositionRequestOwnerId, false);
                    // The second position is sent only when it differs from the first, avoiding a
                    // duplicate send.
                    if (info.Item1 != info.Item2)
                    {
                        PositionSyncService.SendPosition(info.Item1, BookPositionRequestOwnerId, false);
                    }
                });
            }
        }

        /// <summary>
        /// A ducked state is not focused, so nothing is abandoned here and no positions are sent
        /// afterwards.
        /// </summary>
        private void InternalGiveUpAudioFocus()
        {
            LogService.Debug(this, $"{nameof(InternalGiveUpAudioFocus)}");
            if (AudioFocusState == AudioFocusState.AudioFocused)
            {
                DropAudioFocus();
            }
        }

        /// <summary>
        /// Unlike InternalGiveUpAudioFocus this does not check the current state, so it also runs
        /// when focus is not held.
        /// </summary>
        public override void DropAudioFocus()
        {
            this.LogDebug($"{nameof(DropAudioFocus)}");

            AudioFocusRequest result;
            // Must use the same request object that gained focus; if none was stored this counts
            // as a failure and the state stays focused.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
            {
                result = _audioFocusRequest
                    .Map(request => _audioManager.AbandonAudioFocusRequest(request))
                    .ValueOr(AudioFocusRequest.Failed);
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

        protected override void OnStop()
        {
            // Focus is given up first so the final positions are sent while playback state is
            // still intact.
            GiveUpAudioFocus(GiveUpAudioFocusReason.Stop);
            UnRegisterAudioNoisyReceiver();
            ReleaseResources();
            AudioPlayer.Stop();
        }

        public override void StopAndClear()
        {
            LogService.Trace(this, $"{nameof(StopAndClear)} Start");
            // The foreground service is stopped before the base clears player state.
            StopAudioService();
            base.StopAndClear();
        }

        public override void PlayFromPosition(int chapterNumber, int position, bool enableJumpBack = false)
        {
            // The foreground service is requested before the base starts playback from the given
            // chapter and position.
            StartAudioService();
            base.PlayFromPosition(chapterNumber, position, enableJumpBack);
        }

        protected override void PreparePlayFromPosition()
        {
            // Claims the same focus, receiver and Wi-Fi lock as OnPlay, but only after the base
            // preparation has run and without a ConfigPlayerState step.
            base.PreparePlayFromPosition();
            PlayOnFocusGain = true;
            TryToGetAudioFocus();
            RegisterAudioNoisyReceiver();
            AcquireWifiLock();
        }

        public override void StopAudioService()
        {
            LogService.Trace(this, $"{nameof(StopAudioService)} start");
            // Without the foreground check, starting the service only to stop it would require it
            // to call startForeground.
            if (!AudioService.IsRunningInForeground())
            {
                return;
            }

            // The stop is delivered as a start command that carries the stop action, and
            // AudioService handles it.
            var playIntent = new Intent(_context, typeof(AudioService));
            playIntent.SetAction("action_stop_service");
            ContextCompat.StartForegroundService(_context, playIntent);
        }


        public override void StartAudioService()
        {
            // Locked so two concurrent play calls cannot both start the service before either sees
            // it running.
            lock (_serviceSync)
            {
                if (AudioService.IsRunningInForeground())
                {
                    return;
                }
                LogService.Trace(this, $"{nameof(StartAudioService)} Start");
                var playIntent = new Intent(_context, typeof(AudioService));
                playIntent.SetAction("action_start_service");
                ContextCompat.StartForegroundService(_context, playIntent);
            }
        }

        public override void ReleaseResource()
        {
            // The local Wi-Fi lock is released before the base releases its own resources.
            ReleaseResources();
            base.ReleaseResource();
        }

        public override void ObserveBluetoothConnection()
        {
            if (_isBluetoothBroadcastReceiverRegistered)
            {
                return;
            }

            // Covers device link connect and disconnect broadcasts and adapter on/off state
            // changes; BluetoothBroadcastReceiver decides what to do with each one.
            var intentFilter = new IntentFilter();
            intentFilter.AddAction(global::Android.Bluetooth.BluetoothDevice.ActionAclConnected);
            intentFilter.AddAction(global::Android.Bluetooth.BluetoothDevice.ActionAclDisconnected);
            intentFilter.AddAction(global::Android.Bluetooth.BluetoothAdapter.ActionStateChanged);

            _context.RegisterReceiver(_bluetoothBroadcastReceiver, intentFilter);

            _isBluetoothBroadcastReceiverRegistered = true;
        }

        public override void StopObserveBluetoothConnection()
        {
            if (!_isBluetoothBroadcastReceiverRegistered)
            {
                return;
            }
            _context.UnregisterReceiver(_bluetoothBroadcastReceiver);
            _isBluetoothBroadcastReceiverRegistered = false;
        }

        /// <summary>
        /// Called from OnPlay and after every focus change; IsPlaying is read again after
        /// InternalConfigPlayerState because that step may have paused or resumed the player.
        /// </summary>
        private void ConfigPlayerState()
        {
            this.DebugInfo(nameof(ConfigPlayerState));
            InternalConfigPlayerState();

            var isPlaying = AudioPlayer.IsPlaying();
            this.DebugInfo($"{nameof(ConfigPlayerState)} isAudioFocused:{AudioFocusState == AudioFocusState.AudioFocused} isPlaying: {isPlaying}");
            // Non-short-circuit & still evaluates both operands; periodic position sending needs
            // focus and active playback.
            if (AudioFocusState == AudioFocusState.AudioFocused & isPlaying)
            {
                this.DebugInfo($"{nameof(ConfigPlayerState)} {nameof(StartPeriodicalSendingPosition)}");
                // Reached only when focus is held and the player reports playing, for example
                // right after a resume has started the player.
                StartPeriodicalSendingPosition();
            }
        }

        private void InternalConfigPlayerState()
        {
            var isPlaying = AudioPlayer.IsPlaying();
            this.LogDebug($"{nameof(InternalConfigPlayerState)} isPlaying: {isPlaying}, playOnFocusGain: {PlayOnFocusGain}.");

            // Full loss pauses through the service so state is recorded; ducking pauses only the
            // player, leaving playback resumable.
            if (AudioFocusState == AudioFocusState.AudioNoFocusNoDuck)
            {
                if (isPlaying)
                {
                    // Uses the service-level Pause rather than the player's own, unlike the
                    // ducking branch below.
                    Pause();
                }
            }
            else if (AudioFocusState == AudioFocusState.AudioNoFocusCanDuck)
            {
                AudioPlayer.Pause();
            }
            else
            {
                // Resumes once after focus returns, then clears the flag so later focus events do
                // not restart playback.
                if (PlayOnFocusGain && !isPlaying)
                {
                    ResumePlayback(wasFocusRegained: true)
                        .Subscribe();
                    PlayOnFocusGain = false;
                }
            }
        }


        /// <summary>
        /// Stop lets GiveUpAudioFocus send final positions; Pause suppresses them.
        /// </summary>
        protected enum GiveUpAudioFocusReason
        {
            Stop,
            Pause
        }

        /// <summary>
        /// Pauses the service on becoming-noisy only when something is playing, so an already
        /// paused book is left as it is.
        /// </summary>
        private class AudioNoisyReceiver : BroadcastReceiver
        {
            readonly ILogService _logService;
            readonly IPlaybackService _playbackService;

            string Tag => GetType().FullName;

            public AudioNoisyReceiver(ILogService logService, IPlaybackService playbackService)
            {
                _logService = logService;
                _playbackService = playbackService;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // The filter already limits delivery to this action; the check also ignores any
                // other intent that reaches the receiver.
                if (AudioManager.ActionAudioBecomingNoisy.Equals(intent.Action))
                {
                    _logService.Debug(Tag, $"Headphones disconnected.");
                    if (_playbackService.IsPlaying())
                    {
                        _playbackService.Pause();
                    }
                }
            }
        }

        private class AudioFocusChangeListener : Java.Lang.Object, AudioManager.IOnAudioFocusChangeListener
        {
            readonly DroidPlaybackService _playbackService;
            readonly ILogService _logService;

            string Tag => GetType().ToString();

            public AudioFocusChangeListener(DroidPlaybackService playbackService, ILogService logService)
            {
                _playbackService = playbackService;
                _logService = logService;
            }

            /// <summary>
            /// Loss events mark that playback should resume on regain, then every event
            /// re-evaluates the player state.
            /// </summary>
            public void OnAudioFocusChange(AudioFocus focusChange)
            {
                _logService.Debug(Tag, $"onAudioFocusChange. focusChange={focusChange}");
                var isDucking = focusChange == AudioFocus.LossTransientCanDuck;
                if (focusChange == AudioFocus.Gain)
                {
                    // A gain does not clear PlayOnFocusGain; ConfigPlayerState clears it after
                    // resuming.
                    _playbackService.AudioFocusState = AudioFocusState.AudioFocused;
                }
                else if (focusChange == AudioFocus.Loss
                    || focusChange == AudioFocus.LossTransient
                    || isDucking)
                {
                    // A full loss and a transient loss both map to the no-duck state; only the
                    // can-duck loss keeps the player resumable without going through the service
                    // pause.
                    _playbackService.AudioFocusState = (AudioFocusState)(isDucking
                        ? AudioFocusState.AudioNoFocusCanDuck
                        : AudioFocusState.AudioNoFocusNoDuck);

                    // The resume flag is set only if audio was playing when focus was lost, so a
                    // book the user had already paused is not restarted when focus returns.
                    if (_playbackService.IsPlaying())
                    {
                        _playbackService.PlayOnFocusGain = true;
                    }
                }
                else
                {
                    // Unrecognised values change neither the state nor the flag, but
                    // ConfigPlayerState still runs below.
                    _logService.Debug(Tag, $"onAudioFocusChange: Ignoring unsupported focusChange: {focusChange}");
                }

                // For example, a transient loss while playing sets the no-duck state and the flag,
                // and this call pauses; a later gain sets focused, and if the flag is still set
                // and the player is idle, this call resumes.
                _playbackService.ConfigPlayerState();
            }
        }
    }
}
