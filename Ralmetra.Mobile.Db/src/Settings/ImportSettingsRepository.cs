/*
 * Exposes the stored settings records through import-facing interfaces and can reset all of them
 * to defaults. Each property reads its record from the realm again on every access and throws if
 * the record was never created.
 */
using Realms;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Mobile.Db.Settings
{
    internal class ImportSettingsRepository : BaseSettingsRepository, IImportSettingsRepository
    {
        public ImportSettingsRepository(Realm realm)
            : base(realm)
        { }

        public IImportAccountInfo AccountInfo => GetAccountInfo();

        public IImportAudioSettings Audio => GetAudio();

        public IImportCommonSettings Common => GetCommon();

        public IImportReaderSettings Reader => GetReader();

        public IImportAccountSettings Account => GetAccount();

        public IImportAppConfig AppConfig => GetAppConfig();

        public IImportSyncDates SyncDates => GetSyncDates();

        /// <summary>
        /// Resets the seven records in turn; platformInfo goes only to the audio, reader and app
        /// config defaults.
        /// </summary>
        public void RestoreDefaults(Common.IPlatformInfo platformInfo)
        {
            AccountInfo.RestoreDefault();
            Audio.RestoreDefault(platformInfo);
            Common.RestoreDefault();
            Reader.RestoreDefault(platformInfo);
            Account.RestoreDefault();
            AppConfig.RestoreDefault(platformInfo);
            SyncDates.RestoreDefault();
        }
    }
}
