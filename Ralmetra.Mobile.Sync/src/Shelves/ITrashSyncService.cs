/*
 * Synchronizes trash over a core connection.
 */
using Ralmetra.Core.Comm.Client;

namespace Ralmetra.Mobile.Sync.Shelves;

public interface ITrashSyncService
{
    void SyncTrash(ICoreConnection connection);
}
