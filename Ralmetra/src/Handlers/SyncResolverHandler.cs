/*
 * Starts resolver synchronisation when the main view is first shown and again on every app resume
 * after that. Results are only logged. The constructor sets up all three subscriptions, and
 * Dispose drops them together.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using static Ralmetra.Events.AppEvents;
using Ralmetra.Events.MainView;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Handlers
{
    public class SyncResolverHandler : IHandleEvent, IDisposable
    {
        private readonly IResolverSynchronizer _resolverSynchronizer;
        /// <summary>
        /// Stays false until the main view has been reached. Nothing shown here sets it back to
        /// false.
        /// </summary>
        private bool _canSync;

        private readonly CompositeDisposable _subscriptions =
            new CompositeDisposable();

        public SyncResolverHandler(IContainer container)
        {
            _resolverSynchronizer = container.Resolve<IResolverSynchronizer>();


            // Navigating to the main view enables syncing and starts one sync straight away.
            EventsHub.EventsStream<MainViewEvents.NavigatedToMainView>()
                .Subscribe(_ => { HandleNavigatedToMainView(); })
                .DisposeWith(_subscriptions);

            // Resumes before the main view has appeared are ignored; see HandleSync.
            EventsHub.EventsStream<AppResumed>()
                .Subscribe(_ => { HandleSync(); })
                .DisposeWith(_subscriptions);

            // Success and error results are both only written to the debug log.
            _resolverSynchronizer.SyncResultStream
                .Subscribe(HandleSyncResult)
                .DisposeWith(_subscriptions);
        }

        private void HandleNavigatedToMainView()
        {
            _canSync = true;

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

        private void HandleSyncResult(Option<Unit, ResolverSyncError> result)
        {
            result.Match(
                _ => { this.LogDebug($"{nameof(HandleSyncResult)} success"); },
                error => { this.LogDebug($"{nameof(HandleSyncResult)} {error}"); });
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
