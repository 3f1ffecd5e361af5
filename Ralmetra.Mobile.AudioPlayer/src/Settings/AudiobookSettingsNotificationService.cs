/*
 * Publishes audio configuration and sleep-mode state to subscribers through two Rx subjects.
 * Configuration goes through a replay subject that keeps the last value, so a subscriber that
 * arrives late still receives the current settings at once. The first read of AudioConfig, if
 * nothing was published before, seeds that subject with the default provider's
 * ActualAudioSettings. Sleep-mode states go through a plain subject, so only subscribers already
 * present when a state is pushed receive it.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Mobile.AudioPlayer.SleepMode;

namespace Ralmetra.Mobile.AudioPlayer.Settings
{
    public class AudiobookSettingsNotificationService : IAudiobookSettingsNotificationController, IAudiobookSettingsNotificationService
    {
        private readonly IAudioSettingsProvider _defaultSettingsProvider;
        private readonly ISubject<IAudioConfigWrapper> _settingsNotificationSubject;
        private readonly ISubject<SleepModeState> _audioSleepModeStatusSubject;
        /// <summary>
        /// Set by every publish, so later reads of AudioConfig skip seeding the defaults and never
        /// overwrite a value pushed through NotifyAudioSettingsChanged.
        /// </summary>
        private volatile bool _settingsWasPublished;

        public AudiobookSettingsNotificationService(IAudioSettingsProvider defaultSettingsProvider)
        {
            _defaultSettingsProvider = defaultSettingsProvider;
            // A buffer of one keeps only the latest configuration for replay to new subscribers.
            _settingsNotificationSubject = new ReplaySubject<IAudioConfigWrapper>(1);
            _audioSleepModeStatusSubject = new Subject<SleepModeState>();
        }

        public void NotifyAudioSettingsChanged(IAudioConfigWrapper audioConfig)
        {
            _settingsWasPublished = true;
            _settingsNotificationSubject.OnNext(audioConfig);
        }

        public void NotifyAudioSleepModeStatusChanged(SleepModeState sleepModeState)
        {
            _audioSleepModeStatusSubject.OnNext(sleepModeState);
        }

        public IObservable<IAudioConfigWrapper> AudioConfig
        {
            get { return GetSettingsStream(); }
        }

        public IObservable<SleepModeState> AudioSleepModeStatus
        {
            get { return GetAudioSleepModeStatusStream(); }
        }

        private IObservable<IAudioConfigWrapper> GetSettingsStream()
        {
            if (!_settingsWasPublished)
            {
                // Seeding runs on read, so the provider's settings are taken when AudioConfig is
                // first accessed, not when the service is constructed.
                NotifyAudioSettingsChanged(_defaultSettingsProvider.ActualAudioSettings);
            }

            // AsObservable hides the subject, so callers can subscribe but cannot push values
            // through the stream they get.
            return _settingsNotificationSubject.AsObservable();
        }

        private IObservable<SleepModeState> GetAudioSleepModeStatusStream()
        {
            return _audioSleepModeStatusSubject
                .AsObservable();
        }
    }
}
