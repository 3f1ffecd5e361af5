/*
 * Base synchronization manager: starts a sync for a SyncRequest, reports results as Option of a
 * Guid or SynchronizationError, and tells whether a sync is running.
 */
using System;
using System.Reactive;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Sync.Errors;
using Optional;

namespace Ralmetra.Mobile.Sync;

public interface IBaseSyncManager
{
    IObservable<bool> IsSynchronizing { get; }

    IObservable<Option<Guid, SynchronizationError>> Synchronize(SyncRequest syncRequest);

    IObservable<Option<Guid, SynchronizationError>> SyncResultStream { get; }
}
