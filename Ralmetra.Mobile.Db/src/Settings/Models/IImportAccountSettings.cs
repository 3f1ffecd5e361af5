using Optional.Unsafe;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// What the import of the older app's settings and a reset to defaults change on AccountSettings.
    /// </summary>
    public interface IImportAccountSettings
    {
        void ImportLegacyGuiData(GuiDto gui);

        void ImportLegacySyncSettings(SyncSettingsDto syncSettings);

        void ImportLegacyConfigData(ConfigDto config);

        void RestoreDefault();
    }
}
