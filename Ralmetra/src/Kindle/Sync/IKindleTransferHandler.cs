/*
 * Starts a Kindle transfer from a request and exposes two streams. One tells whether a transfer is
 * running, and the other carries either a Guid or a KindleTransferError.
 */
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync.Errors;
using Optional;

namespace Ralmetra.Kindle.Sync
{
    public interface IKindleTransferHandler
    {
        IObservable<bool> TransferInProgressStream { get; }
        
        IObservable<Option<Guid, KindleTransferError>> TransferResultStream { get; }

        void HandleTransfer(KindleTransferRequest transferRequest);
    }
}
