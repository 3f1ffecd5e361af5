using Ralmetra.Core.Comm.Client;

namespace Ralmetra.Kindle.Sync.Shelves;

/// <summary>
/// Interface for synchronize trash with host device
/// </summary>
public interface IKindleTrashSyncService
{
    /// <summary>
    /// Synchronize trash
    /// </summary>
    void SyncTrash(ICoreConnection connection);
}
