using System.Collections.Generic;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.LegacyDB.Models;
using Ralmetra.Mobile.LegacyDB.Models.Settings;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// What the import of the older app's config and a reset to defaults change on AppConfig.
    /// </summary>
    public interface IImportAppConfig
    {
        bool IsUserLoggedIn { get; }

        void ImportLegacyConfigData(ConfigDto config, IEnumerable<ExternalAccount> externalAccounts);

        void RestoreDefault(IPlatformInfo platformInfo);
    }
}
