using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Mobile.Db.Settings
{
    /// <summary>
    /// The settings records as the import of the older app's data and a reset see them.
    /// </summary>
    public interface IImportSettingsRepository : IRealmRepository
    {
        IImportAccountInfo AccountInfo { get; }

        IImportAudioSettings Audio { get; }

        IImportCommonSettings Common { get; }

        IImportReaderSettings Reader { get; }

        IImportAccountSettings Account { get; }

        IImportAppConfig AppConfig { get; }

        IImportSyncDates SyncDates { get; }

        /// <summary>
        /// Puts every settings record back to its defaults.
        /// </summary>
        void RestoreDefaults(IPlatformInfo platformInfo);
    }
}
