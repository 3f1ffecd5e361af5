/*
 * Synchronizes all publications over a core connection, returning PublicationId values, or syncs
 * one publication by local id over an extended connection.
 */
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Sync.Connection;
using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Sync.Publications;

public interface IPublicationSyncService
{
    IEnumerable<PublicationId> SynchronizePublications(ICoreConnection connection);

    void SyncPublication(IExtendedCoreConnection connection, Guid localId);
}
