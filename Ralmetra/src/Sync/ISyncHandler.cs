/*
 * Declares sync triggers, one of them tagged with a request id, plus a stream of in-progress
 * flags.
 */
using System;

namespace Ralmetra.Sync
{
    public interface ISyncHandler
    {
        void HandleSync();
        void HandleSync(Guid requestId);
        IObservable<bool> SyncInProgressStream { get; }
        void SyncUntilError();
    }
}
