using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Kindle.Sync.Connection;

namespace Ralmetra.Kindle.Sync.Publications;

/// <summary>
/// Kindle publication sync service
/// </summary>
public interface IKindlePublicationSyncService
{
    /// <summary>
    /// Synchronize publications
    /// </summary>
    /// <returns>List of remote id of publications needed content sync</returns>
    IEnumerable<PublicationId> SynchronizePublications(ICoreConnection coreConnection);

    /// <summary>
    /// Synchronize publication content by local id
    /// </summary>
    /// <param name="connection">Current connection</param>
    /// <param name="localId">Publication local id</param>
    void SynchronizePublication(ICoreConnection connection, Guid localId);
}
