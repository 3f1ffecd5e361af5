using Ralmetra.Mobile.AudioPlayer.SleepMode;

namespace Ralmetra.Mobile.AudioPlayer.Settings
{
    public interface IAudiobookSettingsNotificationController
    {
        /// <summary>
        /// Publishes to IAudiobookSettingsNotificationService.AudioConfig.
        /// </summary>
        void NotifyAudioSettingsChanged(IAudioConfigWrapper audioConfig);
        /// <summary>
        /// Publishes to AudioSleepModeStatus; the parameter is a SleepModeState despite its name.
        /// </summary>
        void NotifyAudioSleepModeStatusChanged(SleepModeState playerState);
    }
}
