/*
 * Keeps the saved sleep mode setting in step with playback. The constructor subscribes to the
 * sleep mode status stream. When the status becomes Stopped, SleepModeEnabled is switched off in
 * the shared config, and the notification controller receives a wrapper of the current audio
 * settings.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Mobile.AudioPlayer.SleepMode;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Shared;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Db;

namespace Ralmetra.Services
{
    public class AndoidSleepModeSettingService: IAndoidSleepModeSettingService
    {
        private readonly IAudiobookSettingsNotificationService _audioSettingsService;
        private readonly IScheduleProvider _scheduleProvider;
        private readonly IAudiobookSettingsNotificationController _settingsNotificationController;

        public AndoidSleepModeSettingService()
        {
            _audioSettingsService = IoCContainer.Instance.Resolve<IAudiobookSettingsNotificationService>();
            _scheduleProvider = IoCContainer.Instance.Resolve<IScheduleProvider>();
            _settingsNotificationController = IoCContainer.Instance.Resolve<IAudiobookSettingsNotificationController>();
            // Handled on the UI scheduler, so the config change and the notification run on the UI
            // thread.
            _audioSettingsService.AudioSleepModeStatus.ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(OnAudioSleepModeStatusChanged);
        }

        /// <summary>
        /// Only Stopped turns the setting off; every other state is ignored.
        /// </summary>
        private void OnAudioSleepModeStatusChanged(SleepModeState sleepModeState)
        {
            if (sleepModeState == SleepModeState.Stopped)
            {
                DisableSleepModeInSettings();
            }
        }
        
        private void DisableSleepModeInSettings()
        {
            Config.Instance.AudioSettings.SleepModeEnabled = false;
            _settingsNotificationController.NotifyAudioSettingsChanged(new AudioConfigWrapper(Config.Instance.AudioSettings));
        }
    }
}
