/*
 * Imports the legacy doc database: sync dates, publications with their documents and synchrobooks,
 * time statistics, content, text fragments and bookshelves. Publications are imported first, and
 * that import returns a map from legacy numeric ids to new Guid ids. Every later step is given
 * this map to link its rows to the new publications. HasRequiredStructure lets DatabaseMigrator
 * reject doc databases that lack the last_position_sync column.
 */
using System;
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
using Ralmetra.Mobile.LegacyDB.Models;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Ralmetra.Mobile.LegacyDB.Models.Shelves;
using static Ralmetra.Core.Utils.Client.Extensions.EnumerableExtensions;

namespace Ralmetra.Mobile.Db.Migrator
{
    public class DocDatabaseMigrator : SqliteDatabaseMigrator, IDocDatabaseMigrator
    {
        private const string DocDbName = "doc.db3";

        private readonly IImportPublicationsRepository _publicationRepository;
        private readonly IImportSettingsRepository _settingsRepository;

        public DocDatabaseMigrator(Realm realm, IPlatformInfo platformInfo, ISqliteService sqliteService, IRealmFactory realmFactory) : base(platformInfo, sqliteService)
        {
            _publicationRepository = realmFactory.GetRealmRepository<IImportPublicationsRepository>(realm);
            _settingsRepository = realmFactory.GetRealmRepository<IImportSettingsRepository>(realm);
        }

        protected override string DatabasePath => Path.Combine(PlatformInfo.LegacyDbPath, DocDbName);

        /// <summary>
        /// MigratePublications must run before the steps that take idMap, because it is the only
        /// producer of the map. Sync dates do not depend on it and go first.
        /// </summary>
        protected override void Migrate()
        {
            MigrateSyncDates();
            var idMap = MigratePublications();
            MigrateTimeStats(idMap);
            MigrateContent(idMap);
            MigrateTextFragments(idMap);
            MigrateBookShelves(idMap);
        }

        /// <summary>
        /// Bookshelves are imported only when both shelves and shelf items exist; shelves without
        /// items are skipped entirely.
        /// </summary>
        private void MigrateBookShelves(IReadOnlyDictionary<long, Guid> idMap)
        {
            // Items are read only after shelves are found, so an empty shelf table avoids the
            // second query.
            var bookshelves = GetLegacyBookShelves().ToList();
            if (bookshelves.IsEmpty())
            {
                return;
            }

            var bookshelveItems = GetLegacyBookShelfItems().ToList();
            if (bookshelveItems.IsEmpty())
            {
                return;
            }
            
            _publicationRepository.ImportBookShelves(bookshelves, bookshelveItems, idMap);
        }

        private void MigrateTextFragments(IReadOnlyDictionary<long, Guid> idMap)
        {
            var textFragments = GetLegacyTextFragments().ToList();

            if (textFragments.IsEmpty())
            {
                return;
            }

            _publicationRepository.ImportTextFragments(textFragments, idMap);
        }

        private void MigrateContent(IReadOnlyDictionary<long, Guid> idMap)
        {
            var content = GetLegacyContent().ToList();
            if (content.IsEmpty())
            {
                return;
            }

            _publicationRepository.ImportContentData(content, idMap);
        }

        private void MigrateSyncDates()
        {
            GetLegacySyncDates().MatchSome(dto => { _settingsRepository.SyncDates.ImportLegacySyncDates(dto); });
        }

        private void MigrateTimeStats(IReadOnlyDictionary<long, Guid> idMap)
        {
            var timeStats = GetLegacyTimeStats().ToList();

            if (timeStats.IsEmpty())
            {
                return;
            }

            _publicationRepository.ImportTimeStats(timeStats, idMap);
        }

        private IReadOnlyDictionary<long, Guid> MigratePublications()
        {
            var oldPublications = GetLegacyPublication().ToList();
            if (oldPublications.IsEmpty())
            {
                // With no publications, an empty map is returned, and the later steps still import
                // their rows with that empty map.
                return new Dictionary<long, Guid>();
            }

            // Documents are read only when there are publications; a publication list with no
            // documents still goes to the importer, with an empty document list.
            var oldDocuments = GetLegacyDocuments().ToList();

            var idMap = _publicationRepository.ImportPublications(oldPublications, oldDocuments);
            // Synchrobooks are linked through the map just produced, so they must follow
            // ImportPublications.
            _publicationRepository.ImportSynchrobooks(oldPublications, idMap);

            return idMap;
        }

        private IEnumerable<VersionInfoDto> GetLegacyPublication() => GetLegacyData(Enumerable.Empty<VersionInfoDto>());

        private IEnumerable<TimeStatsDto> GetLegacyTimeStats() => GetLegacyData(Enumerable.Empty<TimeStatsDto>());

        private Optional.Option<SyncDatesDto> GetLegacySyncDates() => GetLegacyOptionalData<SyncDatesDto>();

        private IEnumerable<ContentDto> GetLegacyContent() => GetLegacyData(Enumerable.Empty<ContentDto>());

        private IEnumerable<TextFragmentDto> GetLegacyTextFragments() => GetLegacyData(Enumerable.Empty<TextFragmentDto>());

        private IEnumerable<BookShelfDto> GetLegacyBookShelves() => GetLegacyData(Enumerable.Empty<BookShelfDto>());

        private IEnumerable<BookShelfItemDto> GetLegacyBookShelfItems() => GetLegacyData(Enumerable.Empty<BookShelfItemDto>());

        private IEnumerable<DocumentDto> GetLegacyDocuments() => GetLegacyData(Enumerable.Empty<DocumentDto>());

        /// <summary>
        /// Returns false for an older doc schema; DatabaseMigrator then answers ReLoginRequired
        /// instead of migrating.
        /// </summary>
        public bool HasRequiredStructure()
        {
            return HasLastPositionSyncColumn();
        }

        private bool HasLastPositionSyncColumn()
        {
            using (var db = SqliteService.OpenDatabase(DatabasePath))
            {
                // Checks for the last_position_sync column in the Version table through a
                // connection that is disposed when the check returns.
                return SqliteService.ColumnExists(db, "Version", "last_position_sync");
            }
        }
    }
}
