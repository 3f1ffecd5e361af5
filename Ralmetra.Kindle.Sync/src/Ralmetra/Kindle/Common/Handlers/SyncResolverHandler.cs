/*
 * Starts a resolver sync whenever the main view is navigated to, and logs the result of every sync
 * attempt. Both event subscriptions are made in the constructor and held in one
 * CompositeDisposable, which Dispose releases. HandleSync runs a sync only after a main-view
 * navigation has set _canSync.
 */
using System;
using System.Reactive.Disposables;
using static Ralmetra.Kindle.Common.Events.MainViewEvents;
using Ralmetra.Kindle.Common.Extensions;
using Ralmetra.Kindle.Common.Sync.Errors;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;

namespace Ralmetra.Kindle.Common.Handlers
{
    public class SyncResolverHandler : IDisposable
    {
        private readonly IResolverSynchronizer _resolverSynchronizer;
        /// <summary>
        /// Becomes true on the first NavigatedToMainView and is never reset.
        /// </summary>
        private bool _canSync;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public SyncResolverHandler(IResolverSynchronizer resolverSynchronizer)
        {
            _resolverSynchronizer = resolverSynchronizer;

            EventsHub.EventsStream<NavigatedToMainView>()
                .Subscribe(_ => HandleNavigatedToMainView())
                .DisposeWith(_subscriptions);

            // Every result, including refusals such as AlreadyInProgress or ExistingDataUnexpired,
            // arrives here.
            _resolverSynchronizer.SyncResultStream
                .Subscribe(HandleSyncResult)
                .DisposeWith(_subscriptions);
        }

        private void HandleNavigatedToMainView()
        {
            _canSync = true;
            // ResolverSynchronizer.Sync throws InvalidOperationException unless its Init ran
            // first.
            _resolverSynchronizer.Sync();
        }

        private void HandleSync()
        {
            if (!_canSync)
            {
                return;
            }

            _resolverSynchronizer.Sync();
        }

        private void HandleSyncResult(Option<System.Reactive.Unit, ResolverSyncError> result)
        {
            // Results are only logged, with success and error written at debug level.
            result.Match(
                some: _ => this.LogDebug("HandleSyncResult success"),
                none: error => this.LogDebug($"HandleSyncResult {error}")
            );
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
