/*
 * Starts Kindle sync, with or without a request id, and streams whether a sync is in progress.
 */
using Ralmetra.Kindle.Sync.Errors;
using Optional;

namespace Ralmetra.Kindle.Sync
{
    public interface IKindleSyncHandler
    {
        IObservable<bool> SyncInProgressStream { get;  }

        void HandleSync();

        void HandleSync(Guid requestId);
    }
}
