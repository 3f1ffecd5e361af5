/*
 * Copies audio table-of-contents rows and audio content rows from a legacy SQLite database into a
 * repository obtained from the Realm factory for the given realm. Migrate imports the tables of
 * contents first, then the content. Each step reads its rows through the base class's
 * GetLegacyData and skips the import when no rows come back.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.LegacyDB;
using Ralmetra.Mobile.LegacyDB.Migrator;
using Ralmetra.Mobile.LegacyDB.Models.Audio;
using Ralmetra.Mobile.Common;
using Realms;
using Path = System.IO.Path;
using static Ralmetra.Core.Utils.Client.Extensions.EnumerableExtensions;

namespace Ralmetra.Mobile.Db.Migrator
{
    public class SynchrobookDatabaseMigrator : SqliteDatabaseMigrator, ISynchrobookDatabaseMigrator
    {
        private const string DbName = "synchrobook.db";
        private readonly IImportPublicationsRepository _publicationRepository;

        public SynchrobookDatabaseMigrator(Realm realm, IPlatformInfo platformInfo, 
            ISqliteService sqliteService, IRealmFactory realmFactory)
            : base(platformInfo, sqliteService)
        {
            // The repository is obtained for the realm passed in, so the imports go to that realm.
            _publicationRepository = realmFactory.GetRealmRepository<IImportPublicationsRepository>(realm);
        }

        /// <summary>
        /// Points the base class at the legacy file under the platform's synchrobook folder.
        /// </summary>
        protected override string DatabasePath => Path.Combine(PlatformInfo.LegacySynchrobookDbPath, DbName);

        protected override void Migrate()
        {
            MigrateAudioTocs();
            MigrateAudioContentTable();
        }

        private void MigrateAudioContentTable()
        {
            // ToList reads the rows once, so the emptiness check and the import see the same list.
            var items = GetAudioContentItems().ToList();
            if (items.IsEmpty())
            {
                return;
            }
            _publicationRepository.ImportAudioContent(items);
        }

        private void MigrateAudioTocs()
        {
            var legacyAudioTocItems = GetLegacyAudioTocItems().ToList();
            if (legacyAudioTocItems.IsEmpty())
            {
                return;
            }
            _publicationRepository.ImportAudioTocs(legacyAudioTocItems);
        }
        
        /// <summary>
        /// The empty sequence is passed as the default value to GetLegacyData.
        /// </summary>
        private IEnumerable<AudioTocDto> GetLegacyAudioTocItems() =>
            GetLegacyData<IEnumerable<AudioTocDto>>(Enumerable.Empty<AudioTocDto>());

        private IEnumerable<AudioContentDto> GetAudioContentItems() =>
            GetLegacyData<IEnumerable<AudioContentDto>>(Enumerable.Empty<AudioContentDto>());
    }
}
