using Mono.Data.Sqlite;
using Ralmetra.Mobile.LegacyDB.Models.Settings;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads one-time flags from the "KVStore" table; a missing key reads as false.
    /// </summary>
    public class KeyValueStoreReader : BaseLegacyDbReader<KeyValueStoreDto>
    {
        public override string TableName => "KVStore";

        protected override KeyValueStoreDto Read(SqliteConnection connection)
        {
            return new KeyValueStoreDto
            {
                WasApplicationUpdated = connection.GetKeyValueProperty<bool>(TableName, "was_application_updated"),
                WasAudiobookDialogShown = connection.GetKeyValueProperty<bool>(TableName, "was_audiobook_dialog_shown"),
                WasBookshelvesTutorialDialogShown = connection.GetKeyValueProperty<bool>(TableName, "was_bookshelves_tutorial_dialog_shown"),
                WasUpdateToAudiobooksFinished = connection.GetKeyValueProperty<bool>(TableName, "was_update_to_audiobooks_finished"),
                WasWelcomeDialogShown = connection.GetKeyValueProperty<bool>(TableName, "was_welcome_dialog_shown"),
            };
        }
    }
}
