using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.Events;
using Optional;

namespace Ralmetra.Kindle.Sync
{
    /// <summary>
    /// The app's side of sending books to the Kindle: a transfer request goes out as
    /// KindleSyncEvents.TransferRequested (the platform's transfer service runs it); the transfer
    /// counts as in progress until its TransferFinished comes back, whose result is passed on.
    /// </summary>
    public class KindleTransferHandler : IKindleTransferHandler
    {
        private readonly PendingKindleRequests _transfers = new PendingKindleRequests();
        private readonly ISubject<Option<Guid, KindleTransferError>> _transferResults = new Subject<Option<Guid, KindleTransferError>>();

        public KindleTransferHandler()
        {
            EventsHub.EventsStream<KindleSyncEvents.TransferFinished>()
                .ObserveOnUI()
                .Where(finished => _transfers.Finished(finished.Result.Match(id => id, error => error.RequestId)))
                .Subscribe(finished => _transferResults.OnNext(finished.Result));
        }

        public IObservable<bool> TransferInProgressStream => _transfers.InProgressStream;

        public IObservable<Option<Guid, KindleTransferError>> TransferResultStream => _transferResults.AsObservable();

        public void HandleTransfer(KindleTransferRequest transferRequest)
        {
            if (transferRequest == null) throw new ArgumentNullException(nameof(transferRequest));

            _transfers.Started(transferRequest.RequestId);
            KindleSyncEvents.TransferRequested.Publish(transferRequest);
        }
    }
}
