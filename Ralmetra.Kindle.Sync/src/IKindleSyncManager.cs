using System.Reactive;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync.Errors;
using Optional;

namespace Ralmetra.Kindle.Sync;

/// <summary>
/// General synchronization service interface for synchronization of all Kindle's data.
/// </summary>
public interface IKindleSyncManager
{
    /// <summary>
    /// True if synchronization process in progress
    /// </summary>
    IObservable<bool> IsSynchronizing { get; }

    /// <summary>
    /// Synchronize Kindle's data with Core
    /// </summary>
    IObservable<Option<Guid, KindleSynchronizationError>> Synchronize(KindleSyncRequest syncRequest);

    /// <summary>
    /// Synchronize publication content
    /// </summary>
    /// <param name="localId">Publication local id</param>
    /// <param name="requestId">Request id</param>
    IObservable<Option<Guid, KindleSynchronizationError>> SyncPublicationContent(Guid localId, Guid requestId);
}
