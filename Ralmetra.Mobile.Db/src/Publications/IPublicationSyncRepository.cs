/*
 * Write side of publication sync on top of IPublicationRepository. It stores new publications and
 * version updates, applies server meta and rating changes, and marks local access counts and
 * ratings as synchronized. It also records removal schedules and stores available formats. The two
 * import methods take sync items grouped by SyncItemId and return Guids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationSyncRepository : IPublicationRepository
    {
        void StorePublications(IEnumerable<IPublication> publications);
        /// <summary>
        /// Returns publications as well as taking them, so the caller receives the updated records.
        /// </summary>
        IEnumerable<IPublication> UpdateVersion(IEnumerable<PublicationToUpdate> publications);
        void UpdateLocalMeta(IEnumerable<BookSyncResp> metaToUpdate);
        IEnumerable<Guid> ImportRemoteMetaUpdates(IEnumerable<IGrouping<SyncItemId, AbstractSyncItem>> metaList);
        IEnumerable<Guid> ImportRemoteRatings(IEnumerable<IGrouping<SyncItemId, AbstractSyncItem>> ratingList);
        void SetAccessCountSynchronized(IEnumerable<Guid> needToUpdate);
        void SetRatingSynchronized(IEnumerable<Guid> notUpdatedIds);
        /// <summary>
        /// Takes both the server and the local sync instants, the same pair that
        /// IPublicationRemovalData holds.
        /// </summary>
        void MarkForRemoval(IEnumerable<BookToDeleteInfo> booksToDeleteInfos, DateTimeOffset serverSyncTimeUtc, DateTimeOffset localSyncTimeUtc);
        void StoreAvailableFormats(IEnumerable<AvailableFormatsDTO> formats);
    }
}
