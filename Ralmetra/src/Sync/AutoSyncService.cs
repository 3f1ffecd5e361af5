using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.Sync
{
    /// <summary>
    /// From Init on, every sync the app requests is handed to the platform's PerformSync, and a push
    /// asking for a sync, or a sign-in or registration that succeeds (whichever screen shows when it
    /// ends), requests a sync of everything. A repeated Init keeps one subscription.
    /// </summary>
    public abstract class AutoSyncService : IAutoSyncService
    {
        private readonly IContainer _container;
        private readonly SerialDisposable _subscription = new SerialDisposable();

        protected AutoSyncService(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public void Init()
        {
            var syncRequestController = _container.Resolve<ISyncRequestController>();
            var userManager = _container.Resolve<IUserManager>();
            _subscription.Disposable = new CompositeDisposable(
                _container.Resolve<ISyncRequestService>().SyncRequestedStream.Subscribe(PerformSync),
                EventsHub.EventsStream<PushEvents.SyncRequested>().Subscribe(_ => syncRequestController.RequestSyncAll()),
                userManager.LoginResultStream.Merge(userManager.RegisterResultStream).Where(result => result.HasValue)
                    .Subscribe(_ => syncRequestController.RequestSyncAll()));
        }

        protected abstract void PerformSync(SyncRequest syncRequest);
    }
}
