/*
 * Holds audiobook playback settings: speed, skip steps, download directory and sleep timer;
 * ICloneable lets callers take a copy of them.
 */
using System;

namespace Ralmetra.Reader.Db.Configuration
{
    public interface IAudioConfig : ICloneable
    {
        bool DownloadWhenWifi { get; set; }
        float PlaybackSpeed { get; set; }
        int SkipTimeForward { get; set; }
        int SkipTimeBack { get; set; }
        string AudioDirectory { get; set; }

        TimeSpan TimeToSleep { get; set; }
        bool SleepModeEnabled { get; set; }
    }
}
