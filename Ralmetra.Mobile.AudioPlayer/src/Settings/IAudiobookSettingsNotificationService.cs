/*
 * Subscribing side for settings: config objects and SleepModeState changes, each on its own
 * stream.
 */
using Ralmetra.Mobile.AudioPlayer.SleepMode;
using System;

namespace Ralmetra.Mobile.AudioPlayer.Settings
{
    public interface IAudiobookSettingsNotificationService
    {
        IObservable<IAudioConfigWrapper> AudioConfig { get; }
        IObservable<SleepModeState> AudioSleepModeStatus { get; }
    }
}
