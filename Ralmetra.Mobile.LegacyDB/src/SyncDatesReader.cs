/*
 * Loads the last-sync timestamps from the Sync_Dates key/value table into a SyncDatesDto, filling
 * it in Read from the SQLite connection it is given.
 */
using System;
using Ralmetra.Mobile.LegacyDB.Models.Settings;

namespace Ralmetra.Mobile.LegacyDB
{
    public class SyncDatesReader : BaseLegacyDbReader<SyncDatesDto>
    {
        public override string TableName => "Sync_Dates";

        protected override SyncDatesDto Read(Mono.Data.Sqlite.SqliteConnection connection)
        {
            // Each of the five timestamps is looked up under its own key as a nullable DateTime,
            // and no default is passed, unlike the boolean settings readers.
            return new SyncDatesDto
            {
                LastShelvesSync = connection.GetNullableKeyValueProperty<DateTime>(TableName, "shelves"),
                LastTrashSync = connection.GetNullableKeyValueProperty<DateTime>(TableName, "trash"),
                LastSyncDocumentsMeta = connection.GetNullableKeyValueProperty<DateTime>(TableName, "meta"),
                LastSyncTime = connection.GetNullableKeyValueProperty<DateTime>(TableName, "time"),
                LastSyncNotes = connection.GetNullableKeyValueProperty<DateTime>(TableName, "notes")
            };
        }
    }
}
