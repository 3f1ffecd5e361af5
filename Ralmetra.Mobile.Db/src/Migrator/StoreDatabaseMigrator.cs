/*
 * Imports the document keys from the legacy store database into the publications repository. The
 * import runs only when the settings repository reports a logged-in user and the key table is not
 * empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Realms;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.LegacyDB;
using Ralmetra.Mobile.LegacyDB.Migrator;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using static Ralmetra.Core.Utils.Client.Extensions.EnumerableExtensions;

namespace Ralmetra.Mobile.Db.Migrator
{
    public class StoreDatabaseMigrator : SqliteDatabaseMigrator, IStoreDatabaseMigrator
    {
        /// <summary>
        /// Unlike the conf and doc files, this file name has no extension.
        /// </summary>
        private const string DbName = "store";

        private readonly IImportPublicationsRepository _publicationRepository;
        private readonly IImportSettingsRepository _settingsRepository;

        public StoreDatabaseMigrator(Realm realm, IPlatformInfo platformInfo, ISqliteService sqliteService, IRealmFactory realmFactory) 
            : base(platformInfo, sqliteService)
        {
            _publicationRepository = realmFactory.GetRealmRepository<IImportPublicationsRepository>(realm);
            _settingsRepository = realmFactory.GetRealmRepository<IImportSettingsRepository>(realm);
        }

        protected override string DatabasePath => Path.Combine(PlatformInfo.LegacyDbPath, DbName);

        protected override void Migrate()
        {
            // This reads AppConfig from the shared realm. DatabaseMigrator runs the conf migrator,
            // which imports the app config, before this one, so this check sees the state that
            // import produced.
            if (!_settingsRepository.AppConfig.IsUserLoggedIn)
            {
                return;
            }

            // Materialized once, so the emptiness check and the import use the same rows.
            var keys = GetLegacyDocumentKeys().ToList();
            if (keys.IsEmpty())
            {
                return;
            }

            _publicationRepository.ImportPublicationKeys(keys);
        }

        private IEnumerable<DocumentKeyDto> GetLegacyDocumentKeys() => GetLegacyData(Enumerable.Empty<DocumentKeyDto>());
    }
}
