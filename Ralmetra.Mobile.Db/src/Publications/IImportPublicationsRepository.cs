/*
 * Internal contract for moving data from the legacy database models into the current store.
 * ImportPublications returns a dictionary from long ids to new Guids. Synchrobooks, time stats,
 * content, text fragments and shelves all take that dictionary as idMap, so publications have to
 * be imported before them. Audio tables of contents, audio content and document keys are imported
 * without the map, and RemoveAllData empties the store.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.LegacyDB.Models;
using Ralmetra.Mobile.LegacyDB.Models.Audio;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Ralmetra.Mobile.LegacyDB.Models.Shelves;

namespace Ralmetra.Mobile.Db.Publications
{
    interface IImportPublicationsRepository : IRealmRepository
    {
        /// <summary>
        /// Takes both the legacy version infos and the documents; the dictionary it returns is the
        /// idMap the methods below expect.
        /// </summary>
        IReadOnlyDictionary<long, Guid> ImportPublications(IEnumerable<VersionInfoDto> legacyPublications, IEnumerable<DocumentDto> legacyDocuments);
        void ImportSynchrobooks(IEnumerable<VersionInfoDto> legacyPublications, IReadOnlyDictionary<long, Guid> idMap);
        void ImportTimeStats(IEnumerable<TimeStatsDto> legacyTimeStats, IReadOnlyDictionary<long, Guid> idMap);
        void ImportContentData(IEnumerable<ContentDto> contentData, IReadOnlyDictionary<long, Guid> idMap);
        void ImportTextFragments(IEnumerable<TextFragmentDto> textFragments, IReadOnlyDictionary<long, Guid> idMap);
        void ImportBookShelves(IEnumerable<BookShelfDto> bookShelves, IEnumerable<BookShelfItemDto> shelfItems, IReadOnlyDictionary<long, Guid> idMap);
        void ImportAudioTocs(IEnumerable<AudioTocDto> audioTocs);
        void ImportAudioContent(IEnumerable<AudioContentDto> audioContents);
        void ImportPublicationKeys(IEnumerable<DocumentKeyDto> documentKeys);
        void RemoveAllData();
    }
}
