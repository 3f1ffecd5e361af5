using System;
using System.Reactive.Linq;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.Sync
{
    /// <summary>
    /// The app's side of a sync of everything: the request goes to the sync request controller
    /// (the auto-sync service hands it to the platform's sync); the sync manager tells whether a
    /// sync runs.
    /// </summary>
    public class SyncHandler : ISyncHandler
    {
        private readonly IContainer _container;

        public SyncHandler(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public IObservable<bool> SyncInProgressStream => _container.Resolve<ISyncManager>().IsSynchronizing;

        public void HandleSync() => HandleSync(Guid.NewGuid());

        public void HandleSync(Guid requestId) => _container.Resolve<ISyncRequestController>().RequestSyncAll(requestId);

        /// <summary>
        /// Syncs of everything one after another, until one ends in an error.
        /// </summary>
        public void SyncUntilError() =>
            Observable.Defer(() => _container.Resolve<ISyncManager>().Synchronize(SyncRequest.SyncAllRequest()))
                .Repeat()
                .TakeWhile(result => result.HasValue)
                .Subscribe();
    }
}
