/*
 * Syncs publication meta, either for all publications or for one by local id.
 */
using Ralmetra.Core.Comm.Client;
using System;

namespace Ralmetra.Mobile.Sync.Publications.Meta;

public interface IPublicationMetaSyncService
{
    void SyncMeta(ICoreConnection connection);

    void SyncPublicationMeta(ICoreConnection connection, Guid localId);
}
