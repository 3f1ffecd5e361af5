using Ralmetra.Core.Comm.Client;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Sync.Publications;

public interface IRemovePublicationSyncService
{
    /// <summary>
    /// Returns the remote ids found during the removal sync.
    /// </summary>
    IEnumerable<long> SyncForRemoval(ICoreConnection connection);
}
