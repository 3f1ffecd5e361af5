/*
 * Stores when each publication was last transferred, keyed by remote id. It can list all transfers
 * and erase them.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Db.Publications;

public interface IKindlePublicationTransferRepository : IKindleRealmRepository
{
    void Clear();
    IQueryable<IKindlePublicationTransfer> GetAllTransfers();
    void UpdateLastTransferDate(long remoteId, [NotNull] DateTimeOffset lastTransferDate);
}
