/*
 * Reads the single automatic-sync flag from the Sync_Settings key/value table into a
 * SyncSettingsDto.
 */
using Ralmetra.Mobile.LegacyDB.Models.Settings;

namespace Ralmetra.Mobile.LegacyDB
{
    public class SyncSettingsReader : BaseLegacyDbReader<SyncSettingsDto>
    {
        public override string TableName => "Sync_Settings";

        protected override SyncSettingsDto Read(Mono.Data.Sqlite.SqliteConnection connection)
        {
            // The key "auto" is read as a bool, with false passed as its default value.
            return new SyncSettingsDto
            {
                SyncAuto = connection.GetKeyValueProperty(TableName, "auto", false)
            };
        }
    }
}
