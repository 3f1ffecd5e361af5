/*
 * Runs a one-second countdown that signals SleepModeTimerStream once the remaining time has
 * reached zero. The constructor subscribes to the settings stream, to player state changes and to
 * the merged stop and audio-ended streams. A settings change resets the remaining time only when
 * the enable flag or the duration differs from the last seen values. The countdown ticks only
 * while sleep mode is on and playback is playing. Each tick lowers the remaining time by one
 * second and publishes an InProgress notification on a replay subject that keeps the last value.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.AudioPlayer.SleepMode
{
    public class AudiobookSleepModeService : IAudiobookSleepModeService
    {
        private readonly IScheduleProvider _scheduleProvider;
        private readonly ISubject<SleepModeTimerNotification> _audioSleepModeSettingsSubject;
        private readonly ISubject<Unit> _sleepModeTimerStream;
        /// <summary>
        /// Holds the single live tick subscription; assigning a new Disposable disposes the
        /// previous one, so pausing or restarting stops the old ticks.
        /// </summary>
        private readonly SerialDisposable _timerCounterSubscription = new SerialDisposable();
        private readonly IAudiobookSettingsNotificationService _audioSettingsService;
        private readonly IAudiobookSettingsNotificationController _settingsNotificationController;
        private readonly IAudioPlayerService _audioPlayerService;
        private readonly IRalmetraPlaybackService _ralmetraPlaybackService;
        private IObservable<long> _timerCounterStream;
        /// <summary>
        /// Remaining time, kept across pauses; ResumeCountdown is passed this value, so playback
        /// that resumes continues from where it stopped.
        /// </summary>
        private TimeSpan _timerValue;
        /// <summary>
        /// Last seen enable flag and duration; SleepModeSettingsChanged compares incoming
        /// configuration against these two fields.
        /// </summary>
        private bool _sleepModeEnabled;
        private TimeSpan _sleepModeValue;

        public AudiobookSleepModeService(IScheduleProvider scheduleProvider,
                                     IAudiobookSettingsNotificationService audioSettingsService, 
                                     IAudiobookSettingsNotificationController settingsNotificationController,
                                     IRalmetraPlaybackService ralmetraPlaybackService,
                                     IAudioPlayerService audioPlayerService)
        {
            _scheduleProvider = scheduleProvider;
            _audioSettingsService = audioSettingsService;
            _settingsNotificationController = settingsNotificationController;
            _ralmetraPlaybackService = ralmetraPlaybackService;
            _audioPlayerService = audioPlayerService;

            _audioSleepModeSettingsSubject = new ReplaySubject<SleepModeTimerNotification>(1);
            _sleepModeTimerStream = new Subject<Unit>();

            // Settings are handled on the task pool scheduler, so OnAudioSettingsChanged runs off
            // the publisher's thread.
            _audioSettingsService.AudioConfig
                .ObserveOn(_scheduleProvider.TaskPool)
                .Subscribe(OnAudioSettingsChanged);

            _ralmetraPlaybackService.StateChangeStream
                .Subscribe(OnPlaybackStreamChanged);

            // Audio-ended values are mapped to Unit so both streams can be merged; either one
            // reports Stopped through the settings controller.
            Observable.Merge(_ralmetraPlaybackService.AudiobookStopStream, _audioPlayerService.AudioEndedStream.Select(_ => Unit.Default))
                .Subscribe(_ => {
                    OnAudiobookStopped();
                });

        }

        public IObservable<SleepModeTimerNotification> AudioSleepModeSettings
        {
            get { return _audioSleepModeSettingsSubject.AsObservable(); }
        }

        public IObservable<Unit> SleepModeTimerStream
        {
            get { return _sleepModeTimerStream.AsObservable(); }
        }

        private void OnAudioSettingsChanged(IAudioConfigWrapper audioConfig)
        {
            // Example: with 10 minutes enabled and 4:30 left, a new config of 10 minutes enabled
            // keeps 4:30, while 15 minutes resets it to 15:00. The fields start as false and zero,
            // so the first config that is enabled or has a non-zero duration resets it.
            if (SleepModeSettingsChanged(audioConfig))
            {
                _timerValue = audioConfig.TimeToSleep;
            }
            _sleepModeEnabled = audioConfig.SleepModeEnabled;
            _sleepModeValue = audioConfig.TimeToSleep;

            // Not playing or disabled stops the ticks but keeps the remaining time for a later
            // resume.
            if (audioConfig.SleepModeEnabled && _ralmetraPlaybackService.IsPlaying())
            {
                ResumeCountdown(_timerValue);
            }
            else
            {
                PauseCountdown();
            }

            // Initialized is published on every settings change, even when the countdown is
            // paused, and carries the current remaining time.
            _audioSleepModeSettingsSubject.OnNext(new SleepModeTimerNotification
            {
                SleepModeState = SleepModeState.Initialized,
                TimerValue = _timerValue,
            });
        }

        private bool SleepModeSettingsChanged(IAudioConfigWrapper audioConfig)
        {
            return _sleepModeEnabled != audioConfig.SleepModeEnabled || 
                   _sleepModeValue != audioConfig.TimeToSleep;
        }

        /// <summary>
        /// Playing resumes only when sleep mode is enabled; Paused stops the ticks; every other
        /// state leaves the countdown as it is.
        /// </summary>
        private void OnPlaybackStreamChanged(PlayerState playerState)
        {
            switch (playerState)
            {
                case PlayerState.Playing:

                    if (_sleepModeEnabled)
                    {
                        ResumeCountdown(_timerValue);
                    }
                    
                    break;
                case PlayerState.Paused:

                    PauseCountdown();

                    break;
            }
            return;
        }

        private void OnAudiobookStopped()
        {
            _settingsNotificationController.NotifyAudioSleepModeStatusChanged(SleepModeState.Stopped);
        }

        private void StartCountdown(TimeSpan timerValue)
        {
            _timerValue = timerValue;
            // Interval emits its first value one second after subscription and then once per
            // second on the task pool.
            _timerCounterStream = Observable.Interval(TimeSpan.FromSeconds(1), _scheduleProvider.TaskPool);
            _timerCounterSubscription.Disposable = _timerCounterStream
                .ObserveOn(_scheduleProvider.TaskPool)
                .Subscribe(_ => ReduceTimer());
        }

        /// <summary>
        /// Example: from 0:02, the first tick publishes 0:01, the second publishes 0:00, and the
        /// third finds zero, fires the sleep signal and pauses. The value stays at zero afterwards,
        /// so a later resume fires on its first tick unless a settings change resets it.
        /// </summary>
        private void ReduceTimer()
        {
            if (_timerValue == TimeSpan.Zero)
            {
                _sleepModeTimerStream.OnNext(Unit.Default);
                PauseCountdown();
                return;
            }

            _timerValue = _timerValue.Subtract(TimeSpan.FromSeconds(1));
            _audioSleepModeSettingsSubject.OnNext(new SleepModeTimerNotification
            {
                SleepModeState = SleepModeState.InProgress,
                TimerValue = _timerValue
            });
        }

        private void PauseCountdown()
        {
            _timerCounterStream = null;
            // Assigning Disposable.Empty disposes the current tick subscription through the serial
            // disposable.
            _timerCounterSubscription.Disposable = Disposable.Empty;
        }

        private void ResumeCountdown(TimeSpan timerValue)
        {
            PauseCountdown();
            StartCountdown(timerValue);
        }
    }

    /// <summary>
    /// Compared by value: two notifications are equal when both state and timer value match, and
    /// the exact-type check keeps subclasses unequal to this type.
    /// </summary>
    public class SleepModeTimerNotification
    {
        protected bool Equals(SleepModeTimerNotification other)
        {
            return SleepModeState == other.SleepModeState && TimerValue.Equals(other.TimerValue);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;

            return Equals((SleepModeTimerNotification)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiplication wrap on overflow instead of throwing when
                // overflow checking is on.
                return ((int) SleepModeState*397) ^ TimerValue.GetHashCode();
            }
        }

        public SleepModeState SleepModeState { get; set; }
        public TimeSpan TimerValue { get; set; }
    }
}
