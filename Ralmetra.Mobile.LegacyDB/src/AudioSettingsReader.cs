using Ralmetra.Mobile.LegacyDB.Migrator;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads audio player settings; every key has a fallback, such as 30 seconds for both skip
    /// directions and speed 1.
    /// </summary>
    public class AudioSettingsReader : BaseLegacyDbReader<AudioSettingsDto>
    {
        public override string TableName => "AudioConfig";

        protected override AudioSettingsDto Read(SqliteConnection connection)
        {
            return new AudioSettingsDto
            {
                DownloadWhenWifi = connection.GetKeyValueProperty(TableName, "download-when-wifi", true),
                SkipTimeForward = connection.GetKeyValueProperty(TableName, "skiptime-forward", 30),
                SkipTimeBack = connection.GetKeyValueProperty(TableName, "skiptime-back", 30),
                PlaybackSpeed = connection.GetKeyValueProperty(TableName, "playback-speed", 1f)
            };
        }
    }
}
