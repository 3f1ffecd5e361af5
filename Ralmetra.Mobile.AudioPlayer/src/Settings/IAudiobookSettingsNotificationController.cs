/*
 * Publishing side for audio settings and sleep mode state, paired with the streams of
 * IAudiobookSettingsNotificationService.
 */
using Ralmetra.Mobile.AudioPlayer.SleepMode;

namespace Ralmetra.Mobile.AudioPlayer.Settings
{
    public interface IAudiobookSettingsNotificationController
    {
        /// <summary>
        /// Passes a whole IAudioConfigWrapper, the type the AudioConfig stream carries.
        /// </summary>
        void NotifyAudioSettingsChanged(IAudioConfigWrapper audioConfig);
        /// <summary>
        /// Publishes to AudioSleepModeStatus.
        /// </summary>
        void NotifyAudioSleepModeStatusChanged(SleepModeState sleepModeState);
    }
}
