/*
 * Declares a removal sync step that uses a core connection and yields long ids.
 */
using System.Collections.Generic;
using Ralmetra.Core.Comm.Client;

namespace Ralmetra.Mobile.Sync.Publications
{
    public interface IRemovePublicationSyncService
    {
        IEnumerable<long> SyncForRemoval(ICoreConnection connection);
    }
}
