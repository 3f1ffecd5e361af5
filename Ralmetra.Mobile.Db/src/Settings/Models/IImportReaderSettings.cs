using Optional.Unsafe;
using Optional;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms.Weaving;
using Realms;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// What the import of the older app's settings and a reset to defaults change on ReaderSettings.
    /// </summary>
    public interface IImportReaderSettings
    {
        void ImportLegacyGuiData(GuiDto gui);

        void ImportLegacyViewerSettings(ViewerConfigDto dto);

        void RestoreDefault();

        void RestoreDefault(IPlatformInfo platformInfo);
    }
}
