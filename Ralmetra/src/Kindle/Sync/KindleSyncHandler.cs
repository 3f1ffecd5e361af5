using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync
{
    /// <summary>
    /// The app's side of a Kindle sync: the request goes to the Kindle sync request controller
    /// (the auto-sync service runs it); the sync counts as in progress until its SyncFinished comes
    /// back.
    /// </summary>
    public class KindleSyncHandler : IKindleSyncHandler
    {
        private readonly IKindleSyncRequestController _syncRequestController;
        private readonly PendingKindleRequests _syncs = new PendingKindleRequests();

        public KindleSyncHandler(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _syncRequestController = container.Resolve<IKindleSyncRequestController>();
            EventsHub.EventsStream<KindleSyncEvents.SyncFinished>()
                .ObserveOnUI()
                .Subscribe(finished => _syncs.Finished(finished.Result.Match(id => id, error => error.RequestId)));
        }

        public IObservable<bool> SyncInProgressStream => _syncs.InProgressStream;

        public void HandleSync() => HandleSync(Guid.NewGuid());

        public void HandleSync(Guid requestId)
        {
            _syncs.Started(requestId);
            _syncRequestController.RequestSyncAll(requestId);
        }
    }
}
