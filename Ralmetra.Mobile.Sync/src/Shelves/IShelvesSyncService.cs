/*
 * Synchronizes shelves over a core connection.
 */
using Ralmetra.Core.Comm.Client;

namespace Ralmetra.Mobile.Sync.Shelves;

public interface IShelvesSyncService
{
    void SyncShelves(ICoreConnection connection);
}
