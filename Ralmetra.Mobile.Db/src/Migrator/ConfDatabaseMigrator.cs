/*
 * Copies the legacy conf SQLite database into the realm-backed settings and unlimited-info
 * repositories. Migrate reads each legacy record through the base class's GetLegacyOptionalData or
 * GetLegacyData helpers and passes whatever is present to the matching importer. The GUI record is
 * read once and shared by the common, reader and account settings. The config record is read once
 * and shared by the account settings and the app config. IsUserLoggedIn opens the same file
 * separately, so DatabaseMigrator can decide whether migration is worthwhile before running it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Optional;
using Realms;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.LegacyDB;
using Ralmetra.Mobile.LegacyDB.Migrator;
using Ralmetra.Mobile.LegacyDB.Models;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using static Ralmetra.Core.Utils.Client.Extensions.EnumerableExtensions;

namespace Ralmetra.Mobile.Db.Migrator
{
    public class ConfDatabaseMigrator : SqliteDatabaseMigrator, IConfDatabaseMigrator
    {
        /// <summary>
        /// Public so other code can refer to the conf file name; DatabasePath joins it to the
        /// platform's legacy database folder.
        /// </summary>
        public const string ConfDbName = "conf.db3";

        private readonly IImportSettingsRepository _settingsRepository;
        private readonly IUnlimitedInfoImportRepository _unlimitedInfoRepository;

        /// <summary>
        /// Both repositories are taken from the realm passed in, so every import lands in the realm
        /// the caller is migrating into.
        /// </summary>
        public ConfDatabaseMigrator(Realm realm, IPlatformInfo platformInfo, ISqliteService sqliteService, IRealmFactory realmFactory) : base(platformInfo, sqliteService)
        {
            _settingsRepository = realmFactory.GetRealmRepository<IImportSettingsRepository>(realm);
            _unlimitedInfoRepository = realmFactory.GetRealmRepository<IUnlimitedInfoImportRepository>(realm);
        }

        protected override string DatabasePath => Path.Combine(PlatformInfo.LegacyDbPath, ConfDbName);

        /// <summary>
        /// Each step imports only what the legacy tables hold and skips absent records. Values read
        /// once here are passed down instead of being re-queried, so the GUI row feeds three
        /// importers and the config row feeds two.
        /// </summary>
        protected override void Migrate()
        {
            MigrateAccountTable();
            MigrateAudioConfigTable();

            var legacyGuiOrNone = GetLegacyGuiData();
            MigrateCommonSettings(legacyGuiOrNone);

            MigrateViewerConfigTable(legacyGuiOrNone);

            var syncSettingsOrNone = GetLegacySyncSettings();
            var configOrNone = GetLegacyConfig();
            MigrateViewerAccountSettings(legacyGuiOrNone, syncSettingsOrNone, configOrNone);

            var externalAccounts = GetLegacyExternalAccounts();
            MigrateAppConfig(configOrNone, externalAccounts);

            MigrateUnlimitedLog();
        }

        private void MigrateAccountTable()
        {
            // MatchSome runs the import only when the account record exists; otherwise the account
            // settings are left untouched.
            GetLegacyAccountInfoData().MatchSome(dto => { _settingsRepository.AccountInfo.ImportLegacyData(dto); });
        }

        private void MigrateAudioConfigTable()
        {
            GetLegacyAudioSettingsData().MatchSome(dto => { _settingsRepository.Audio.ImportLegacyData(dto); });
        }

        private void MigrateCommonSettings(Option<GuiDto> guiOrNone)
        {
            var commonSettings = _settingsRepository.Common;
            var keyValueOrNone = GetKeyValueStoreData();

            // With neither source present nothing is imported; if only one is present, only that
            // importer runs.
            if (!guiOrNone.HasValue && !keyValueOrNone.HasValue)
            {
                return;
            }

            guiOrNone.MatchSome(gui => { commonSettings.ImportLegacyGuiData(gui); });
            keyValueOrNone.MatchSome(dto => { commonSettings.ImportLegacyKeyValueData(dto); });
        }

        private void MigrateViewerConfigTable(Option<GuiDto> guiOrNone)
        {
            var viewerConfigOrNone = GetLegacyViewerConfig();

            // The Reader settings object is not fetched at all when both the GUI and viewer-config
            // records are absent.
            if (!guiOrNone.HasValue && !viewerConfigOrNone.HasValue)
            {
                return;
            }

            var readerSettings = _settingsRepository.Reader;

            guiOrNone.MatchSome(gui => { readerSettings.ImportLegacyGuiData(gui); });
            viewerConfigOrNone.MatchSome(dto => { readerSettings.ImportLegacyViewerSettings(dto); });
        }

        private void MigrateViewerAccountSettings(Option<GuiDto> guiOrNone, Option<SyncSettingsDto> syncSettingsOrNone, Option<ConfigDto> configOrNone)
        {
            // Any one of the three sources is enough to run the account import, and each present
            // source goes to its own importer.
            if (!guiOrNone.HasValue && !syncSettingsOrNone.HasValue && !configOrNone.HasValue)
            {
                return;
            }

            var accountSettings = _settingsRepository.Account;

            guiOrNone.MatchSome(gui => { accountSettings.ImportLegacyGuiData(gui); });
            syncSettingsOrNone.MatchSome(syncSettings => { accountSettings.ImportLegacySyncSettings(syncSettings); });
            configOrNone.MatchSome(config => { accountSettings.ImportLegacyConfigData(config); });
        }

        private void MigrateAppConfig(Option<ConfigDto> configOrNone, IEnumerable<ExternalAccount> externalAccounts)
        {
            // External accounts are imported only together with the config record; if the config
            // row is absent they are dropped, even when the list is non-empty.
            configOrNone.MatchSome(config => { _settingsRepository.AppConfig.ImportLegacyConfigData(config, externalAccounts); });
        }

        private void MigrateUnlimitedLog()
        {
            // Materialized so the emptiness check and the import use the same rows, and the
            // repository is not called for an empty list.
            var unlimitedInfo = GetLegacyUnlimitedInfo().ToList();
            if (unlimitedInfo.IsEmpty())
            {
                return;
            }

            _unlimitedInfoRepository.ImportLegacyData(unlimitedInfo);
        }

        private Option<AccountInfoDto> GetLegacyAccountInfoData() => GetLegacyOptionalData<AccountInfoDto>();

        private Option<KeyValueStoreDto> GetKeyValueStoreData() => GetLegacyOptionalData<KeyValueStoreDto>();

        private Option<AudioSettingsDto> GetLegacyAudioSettingsData() => GetLegacyOptionalData<AudioSettingsDto>();

        private Option<ViewerConfigDto> GetLegacyViewerConfig() => GetLegacyOptionalData<ViewerConfigDto>();

        private Option<GuiDto> GetLegacyGuiData() => GetLegacyOptionalData<GuiDto>();

        private Option<SyncSettingsDto> GetLegacySyncSettings() => GetLegacyOptionalData<SyncSettingsDto>();

        private Option<ConfigDto> GetLegacyConfig() => GetLegacyOptionalData<ConfigDto>();

        /// <summary>
        /// The collection readers give GetLegacyData an empty sequence as the default value, while
        /// the single-record readers use Option instead.
        /// </summary>
        private IEnumerable<UnlimitedInfoDto> GetLegacyUnlimitedInfo() => GetLegacyData(Enumerable.Empty<UnlimitedInfoDto>());

        private IEnumerable<ExternalAccount> GetLegacyExternalAccounts() => GetLegacyData(Enumerable.Empty<ExternalAccount>());

        /// <summary>
        /// Opens its own connection and disposes of it afterwards. It reports true when the Config
        /// table's username column has a value that is neither null nor empty.
        /// </summary>
        public bool IsUserLoggedIn()
        {
            using (var db = SqliteService.OpenDatabase(DatabasePath))
            {
                return SqliteService.HasValue<string>(db, "Config", "username", s => !string.IsNullOrEmpty(s));
            }
        }
    }
}
