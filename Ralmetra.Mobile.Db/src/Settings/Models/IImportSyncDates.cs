using Ralmetra.Mobile.LegacyDB.Models.Settings;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// What the import of the older app's sync dates and a reset to defaults change on SyncDates.
    /// </summary>
    public interface IImportSyncDates
    {
        void ImportLegacySyncDates(SyncDatesDto dto);

        void RestoreDefault();
    }
}
