using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;

namespace Ralmetra.Reader.Sync.CustomSync
{
    /// <summary>
    /// Base of the per-type synchronizers: the items they export are kept by their sync ids, so
    /// the ids go to the server first and the items the server asks for are taken by id.
    /// </summary>
    abstract class AbstractSynchronizer
    {
        protected static void addToSyncIdCache<T>(Dictionary<SyncItemId, T> cache, T item) where T : AbstractSyncItem
        {
            cache[item.SynchronizationId] = item;
        }

        protected static SyncItemId[] getArray<T>(Dictionary<SyncItemId, T> cache) where T : AbstractSyncItem
        {
            return cache.Keys.ToArray();
        }
    }
}
