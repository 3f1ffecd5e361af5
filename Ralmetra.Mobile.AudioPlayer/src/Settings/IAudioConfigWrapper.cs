/*
 * Read-only audio settings: Wi-Fi download rule, playback speed, skip times as ints, sleep time as
 * a TimeSpan and a sleep mode flag.
 */
using System;

namespace Ralmetra.Mobile.AudioPlayer.Settings
{
    public interface IAudioConfigWrapper
    {
        bool DownloadWhenWifi { get; }
        float PlaybackSpeed { get; }
        int SkipTimeForward { get; }
        int SkipTimeBack { get; }
        TimeSpan TimeToSleep { get; }
        bool SleepModeEnabled { get; }
    }
}
