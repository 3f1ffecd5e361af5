using Optional;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// What the import of the older app's settings and a reset to defaults change on CommonSettings.
    /// </summary>
    public interface IImportCommonSettings
    {
        void ImportLegacyGuiData(GuiDto gui);

        void ImportLegacyKeyValueData(KeyValueStoreDto dto);

        void RestoreDefault();

        bool WasDbMigrated { get; }

        void MigrationFinished();
    }
}
