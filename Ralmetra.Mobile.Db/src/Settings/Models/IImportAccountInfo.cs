using Optional.Unsafe;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// What the import of the older app's settings and a reset to defaults change on AccountInfo.
    /// </summary>
    public interface IImportAccountInfo
    {
        void ImportLegacyData(AccountInfoDto accountInfoDto);

        void RestoreDefault();
    }
}
