using System;
using System.Collections.Generic;
using System.Linq;
using Daltevan.DownloadManager.Enums;
using JetBrains.Annotations;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications.Model;
using Optional;
using Realms;

namespace Ralmetra.Kindle.Db.Publications;

/// <summary>
/// Publication queries and writes; trashed publications are kept and can be restored from the
/// trash.
/// </summary>
public interface IKindlePublicationRepository : IKindleReadRepository<IKindlePublication>, IKindleWriteRepository
{
    Option<IKindlePublication> GetPublicationById(Guid localId);
    /// <summary>
    /// Returns a live query, so it must be used while its realm is open.
    /// </summary>
    IQueryable<IKindlePublication> GetAllPublications();
    IEnumerable<IKindlePublication> GetAllShelvePublications();
    IEnumerable<IKindlePublication> GetAllPublicationsInTrash();
    IEnumerable<IKindlePublication> GetAllDownloadedPublications();
    IEnumerable<IKindlePublication> GetAllPublicationsToDownload();
    Option<IKindlePublication> GetPublicationByRemoteId(long remoteId);
    /// <summary>
    /// Ids that do not exist are expected to be skipped rather than treated as an error.
    /// </summary>
    void MoveToTrash([NotNull] IEnumerable<Guid> publicationIds);
    void RestoreFromTrash(IKindlePublication publication);
    void StorePublications([NotNull] IEnumerable<IKindlePublication> publications);
    /// <summary>
    /// Returns the publications whose version changed.
    /// </summary>
    IEnumerable<IKindlePublication> UpdateVersion([NotNull] IEnumerable<KindlePublicationToUpdate> publications);
    /// <summary>
    /// Records how far the publication's download went; a publication being downloaded is not
    /// downloaded yet.
    /// </summary>
    void SetDownloadProgress(Guid localId, uint progress, DownloadStatusEnum status);
    /// <summary>
    /// The publication with its stored server data as the document to apply; throws when no
    /// publication has this id.
    /// </summary>
    KindlePublicationToUpdate GetPublicationToUpdate(Guid localId);
}
