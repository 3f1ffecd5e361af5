/*
 * Holds the audio player settings as key/value rows of the AudioConfig table: skip distances,
 * playback speed, the Wi-Fi download rule, the audio directory and the sleep timer. Each is loaded
 * into a nullable field on first read and written through updateProperty on set. CreateCommand and
 * FillCommand create the table and seed it with the same defaults the DEFAULT_ constants hold, and
 * restoreDefaults writes those defaults back. Sleep mode is kept only in memory. Clone copies the
 * seven properties into a new instance, and Equals compares the same seven against any
 * IAudioConfig.
 */
using System;
using System.Globalization;
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Reader.Db.Sql.Configuration
{
    public class SqlAudioConfig : ASqlSettingsDb, IAudioConfig, ICloneable
    {
        public const int DEFAULT_SKIP_TIME_FORWARD = 30;
        public const int DEFAULT_SKIP_TIME_BACK = 30;
        public const float DEFAULT_PLAYBACK_SPEED = 1;
        /// <summary>
        /// TimeSpan cannot be a const, so the default sleep time is an instance field; it matches
        /// the 30 minutes seeded by FillCommand.
        /// </summary>
        public TimeSpan DEFAULT_SLEEP_TIME = TimeSpan.FromMinutes(30);
        public const bool DEFAULT_DOWNLOAD_WHEN_WIFI = true;
        public const string DEFAULT_AUDIO_DIRECTORY = "";

        #region Fields

        bool? _downloadWhenWifi;
        float? _playbackSpeed;
        int? _skipTimeForward;
        int? _skipTimeBack;
        string _audioDirectory;
        TimeSpan? _sleepTime;
        /// <summary>
        /// A plain bool rather than a nullable one: sleep mode has no database row and starts as
        /// false for every new instance.
        /// </summary>
        bool _sleepModeEnabled;

        #endregion

        #region Fill and create commands

        private const string AUDIO_KEY_SKIP_TIME_FORWARD = "skiptime-forward";
        private const string AUDIO_KEY_SLEEP_TIME = "sleep-time";
        private const string AUDIO_KEY_SKIP_TIME_BACK = "skiptime-back";
        private const string AUDIO_KEY_PLAYBACK_SPEED = "playback-speed";
        private const string AUDIO_KEY_DOWNLOAD_WHEN_WIFI = "download-when-wifi";
        private const string AUDIO_KEY_AUDIO_DIRECTORY = "audio-directory";
        /// <summary>
        /// Seeds one row per key. The sleep time is stored as ticks, so 30 minutes is written as
        /// 18000000000, that is 30 × 60 × 10,000,000.
        /// </summary>
        public static readonly string FillCommand = @"insert into AudioConfig(key, value)
                        values ('skiptime-forward', '30');
                        insert into AudioConfig(key, value)
                        values ('skiptime-back', '30');
                        insert into AudioConfig(key, value)
                        values ('playback-speed', '1');
                        insert into AudioConfig(key, value)
                        values ('download-when-wifi', 'true');
                        insert into AudioConfig(key, value)
                        values ('audio-directory', '');
                        insert into AudioConfig(key, value)
                        values ('sleep-time', '" + TimeSpan.FromMinutes(30).Ticks + @"');";

        /// <summary>
        /// key is the primary key, so each setting can have only one row and FillCommand can be run
        /// only once against a table.
        /// </summary>
        public const string CreateCommand = @"create table AudioConfig(
                    key varchar(20) NOT NULL PRIMARY KEY,
                    value varchar(20) DEFAULT NULL
                );";
        #endregion

        #region ASqlSettingsDb impl

        #region Queries

        protected override string UpdateQueryFormat
        {
            // The setting key is formatted into the SQL as a quoted literal; only the value is
            // passed as the :val parameter.
            get { return "UPDATE AudioConfig SET value = :val WHERE key = '{0}'"; }
        }

        protected override string SelectQueryFormat
        {
            get { return "SELECT value FROM AudioConfig WHERE key = '{0}'"; }
        }

        protected override string InsertQueryFormat
        {
            get { return "INSERT INTO AudioConfig(value, key) VALUES (:val, '{0}')"; }
        }

        #endregion

        #endregion

        #region IAudioConfig impl

        public bool DownloadWhenWifi
        {
            get
            {
                if (!_downloadWhenWifi.HasValue)
                {
                    _downloadWhenWifi = getProperty<bool>(SqlAudioConfig.AUDIO_KEY_DOWNLOAD_WHEN_WIFI);
                }
                return _downloadWhenWifi.Value;
            }
            set
            {
                updateProperty(SqlAudioConfig.AUDIO_KEY_DOWNLOAD_WHEN_WIFI, value);
                _downloadWhenWifi = value;
            }
        }

        public float PlaybackSpeed
        {
            get
            {
                if (!_playbackSpeed.HasValue)
                {
                    // The speed is kept as text and parsed with the invariant culture, so "1.5"
                    // reads as 1.5 whatever the device's locale.
                    string val = getProperty<string>(AUDIO_KEY_PLAYBACK_SPEED);
                    float val2;
                    if (string.IsNullOrEmpty(val) || !float.TryParse(val, NumberStyles.Float,
                                  CultureInfo.InvariantCulture, out val2))
                    {
                        // A missing or unparsable value returns 1 without caching it, so every
                        // read repeats the database lookup until a valid value has been stored.
                        return DEFAULT_PLAYBACK_SPEED;
                    }
                    _playbackSpeed = val2;
                }
                return _playbackSpeed.Value;
            }
            set
            {
                // Formatting with the invariant culture writes 1.5 as "1.5", which matches what
                // the getter parses.
                updateProperty(AUDIO_KEY_PLAYBACK_SPEED, string.Format(CultureInfo.InvariantCulture, "{0}", value));
                _playbackSpeed = value;
            }
        }

        public int SkipTimeForward
        {
            get
            {
                if (!_skipTimeForward.HasValue)
                {
                    _skipTimeForward = getProperty<int>(SqlAudioConfig.AUDIO_KEY_SKIP_TIME_FORWARD);
                }
                return _skipTimeForward.Value;
            }
            set
            {
                updateProperty(SqlAudioConfig.AUDIO_KEY_SKIP_TIME_FORWARD, value);
                _skipTimeForward = value;
            }
        }

        public int SkipTimeBack
        {
            get
            {
                if (!_skipTimeBack.HasValue)
                {
                    _skipTimeBack = getProperty<int>(SqlAudioConfig.AUDIO_KEY_SKIP_TIME_BACK);
                }
                return _skipTimeBack.Value;
            }
            set
            {
                updateProperty(SqlAudioConfig.AUDIO_KEY_SKIP_TIME_BACK, value);
                _skipTimeBack = value;
            }
        }

        public TimeSpan TimeToSleep
        {
            get
            {
                if (!_sleepTime.HasValue)
                {
                    // The sleep time is stored as a tick count; a missing row falls back to the
                    // ticks of DEFAULT_SLEEP_TIME.
                    _sleepTime = new TimeSpan(getProperty<long>(AUDIO_KEY_SLEEP_TIME, DEFAULT_SLEEP_TIME.Ticks));
                }
                return _sleepTime.Value;
            }
            set
            {
                updateProperty(SqlAudioConfig.AUDIO_KEY_SLEEP_TIME, value.Ticks);
                _sleepTime = value;
            }
        }

        public bool SleepModeEnabled
        {
            get
            {
                return _sleepModeEnabled;
            }
            set
            {
                _sleepModeEnabled = value;
            }
        }

        public string AudioDirectory
        {
            get
            {
                // This getter does not cache: every read queries the database and overwrites the
                // field.
                _audioDirectory = getProperty<string>(AUDIO_KEY_AUDIO_DIRECTORY);
                return _audioDirectory;
            }
            set
            {
                updateProperty(SqlAudioConfig.AUDIO_KEY_AUDIO_DIRECTORY, value);
                _audioDirectory = value;
            }
        }

        #endregion

        #region ICloneable impl

        public object Clone()
        {
            // The object initializer runs each setter, so every value read here is also passed to
            // updateProperty again, not only copied into the new instance's fields.
            var res = new SqlAudioConfig
            {
                SkipTimeForward = SkipTimeForward,
                SkipTimeBack = SkipTimeBack,
                PlaybackSpeed = PlaybackSpeed,
                DownloadWhenWifi = DownloadWhenWifi,
                AudioDirectory = AudioDirectory,
                TimeToSleep = TimeToSleep,
                SleepModeEnabled = SleepModeEnabled
            };
            return res;
        }

        #endregion

        #region helpers

        public void restoreDefaults()
        {
            // Resets every persisted setting; SleepModeEnabled is left as it is.
            SkipTimeForward = DEFAULT_SKIP_TIME_FORWARD;
            SkipTimeBack = DEFAULT_SKIP_TIME_BACK;
            PlaybackSpeed = DEFAULT_PLAYBACK_SPEED;
            DownloadWhenWifi = DEFAULT_DOWNLOAD_WHEN_WIFI;
            AudioDirectory = DEFAULT_AUDIO_DIRECTORY;
            TimeToSleep = DEFAULT_SLEEP_TIME;
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            IAudioConfig second = obj as IAudioConfig;
            if (second != null)
            {
                // PlaybackSpeed is compared with exact float equality, so two speeds are equal
                // only if they parsed to the same float.
                return DownloadWhenWifi == second.DownloadWhenWifi
                    && PlaybackSpeed == second.PlaybackSpeed
                    && SkipTimeForward == second.SkipTimeForward
                    && SkipTimeBack == second.SkipTimeBack
                    && AudioDirectory == second.AudioDirectory
                    && TimeToSleep == second.TimeToSleep
                    && SleepModeEnabled == second.SleepModeEnabled;
            }
            // For objects that are not IAudioConfig, the result is whatever the base class's
            // Equals returns.
            return base.Equals(obj);
        }

        #endregion
    }
}
