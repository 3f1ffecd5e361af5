/*
 * Exposes the stored audio configuration to the player through read-only forwarding properties.
 * Each read of ActualAudioSettings wraps whatever Config.Instance.AudioSettings returns at that
 * moment, so callers get the current settings object rather than one captured earlier.
 */
using System;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Mobile.Shared
{
    public class AudioConfigWrapper : IAudioConfigWrapper
    {
        private readonly IAudioConfig _audioConfig;

        public AudioConfigWrapper(IAudioConfig audioConfig)
        {
            _audioConfig = audioConfig;
        }

        public bool DownloadWhenWifi => _audioConfig.DownloadWhenWifi;
        public float PlaybackSpeed => _audioConfig.PlaybackSpeed;
        public int SkipTimeForward => _audioConfig.SkipTimeForward;
        public int SkipTimeBack => _audioConfig.SkipTimeBack;
        public TimeSpan TimeToSleep => _audioConfig.TimeToSleep;
        public bool SleepModeEnabled => _audioConfig.SleepModeEnabled;
    }

    public class AudioSettingsProvider : IAudioSettingsProvider
    {
        public IAudioConfigWrapper ActualAudioSettings => new AudioConfigWrapper(Config.Instance.AudioSettings);
    }
}
