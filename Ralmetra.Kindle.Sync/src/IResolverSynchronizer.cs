/*
 * Contract for a disposable resolver synchronizer that reports each sync outcome on an observable
 * stream.
 */
using Ralmetra.Kindle.Common.Sync.Errors;
using Optional;
using System;
using System.Reactive;

namespace Ralmetra.Kindle.Sync
{
    public interface IResolverSynchronizer : IDisposable
    {
        void Init();
        void Sync();

        IObservable<Option<Unit, ResolverSyncError>> SyncResultStream { get; }
    }
}
