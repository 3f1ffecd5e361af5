/*
 * Extends the base sync manager with a content sync for a single publication.
 */
using System;
using Optional;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Interface describing synchronization manager
/// </summary>
public interface ISyncManager : IBaseSyncManager
{
    /// <summary>
    /// Takes the publication's local id and a caller-supplied request id, and returns a Guid or
    /// SynchronizationError.
    /// </summary>
    IObservable<Option<Guid, SynchronizationError>> SyncPublicationContent(Guid localId, Guid requestId);
}
