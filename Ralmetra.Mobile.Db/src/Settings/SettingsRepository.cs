/*
 * Read-facing view of the settings records that implements ISettingsRepository, the interface
 * SettingsReader resolves; each property fetches its record again on every access and throws if it
 * was never created.
 */
using Realms;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Mobile.Db.Settings
{
    internal class SettingsRepository : BaseSettingsRepository, ISettingsRepository
    {
        public SettingsRepository(Realm realm)
            : base(realm)
        { }

        public IAppConfig AppConfig => GetAppConfig();

        public IAccountSettings Account => GetAccount();

        public IAudioSettings Audio => GetAudio();

        public ICommonSettings Common => GetCommon();

        public IReaderSettings Reader => GetReader();

        public IAccountInfo AccountInfo => GetAccountInfo();

        public ISyncDates SyncDates => GetSyncDates();
    }
}
