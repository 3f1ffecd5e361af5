/*
 * Runs Kindle synchronizations one at a time and reports each as an Option carrying the request
 * id. Synchronize and SyncPublicationContent both go through RunInSync, which uses _syncLock and
 * _isSynchronizing so any call made while a sync is running gets AlreadyInProgress; each change of
 * the flag is also pushed to IsSynchronizing. InvokeSync checks connectivity, logs in, runs the
 * chosen action and then logs out with the items that action confirmed. Exceptions become
 * ProtocolError or GeneralError. Only full syncs publish SyncFinished.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Extensions;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Kindle.Sync.Publications;
using Ralmetra.Kindle.Sync.Shelves;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Sync
{
    public class KindleSyncManager : IKindleSyncManager
    {
        private readonly IKindleConnectionFactory _connectionFactory;
        private readonly IKindleConnectivity _connectivity;
        private readonly IKindlePublicationStatusService _kindlePublicationStatusService;
        private readonly IKindlePublicationSyncService _kindlePublicationSyncService;
        private readonly IKindleTrashSyncService _kindleTrashSyncService;
        private readonly IKindleConnectionLoginHandler _kindleConnectionLoginHandler;
        private readonly IKindleRealmFactory _kindleRealmFactory;

        private readonly object _syncLock = new();
        private readonly object _connectionLock = new();
        /// <summary>
        /// A BehaviorSubject starting at false gives each new IsSynchronizing subscriber the
        /// current state at once.
        /// </summary>
        private readonly ISubject<bool> _isSynchronizingStream = new BehaviorSubject<bool>(false);
        private volatile bool _isSynchronizing;

        public KindleSyncManager(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _connectionFactory = container.Resolve<IKindleConnectionFactory>();
            _connectivity = container.Resolve<IKindleConnectivity>();
            _kindlePublicationStatusService = container.Resolve<IKindlePublicationStatusService>();
            _kindlePublicationSyncService = container.Resolve<IKindlePublicationSyncService>();
            _kindleTrashSyncService = container.Resolve<IKindleTrashSyncService>();
            _kindleConnectionLoginHandler = container.Resolve<IKindleConnectionLoginHandler>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        }

        /// <summary>
        /// AsObservable hides the subject, so callers can observe the state but cannot push values
        /// into it.
        /// </summary>
        public IObservable<bool> IsSynchronizing => _isSynchronizingStream.AsObservable();

        public IObservable<Option<Guid, KindleSynchronizationError>> Synchronize(KindleSyncRequest syncRequest)
        {
            if (syncRequest == null)
            {
                throw new ArgumentNullException(nameof(syncRequest));
            }

            this.LogDebug("Synchronize started");

            var syncRequestGuid = syncRequest.RequestId;
            
            // Publish runs for every result value, errors included, so an AlreadyInProgress or
            // NoNetwork result is announced as a finished sync too.
            return RunInSync(SynchronizeAll, syncRequestGuid)
                .Do(KindleSyncEvents.SyncFinished.Publish);
        }

        public IObservable<Option<Guid, KindleSynchronizationError>> SyncPublicationContent(Guid localId, Guid requestId)
        {
            // Shares the single-sync guard with Synchronize but publishes no SyncFinished event.
            return RunInSync(connection => SyncPublicationContent(connection, localId), requestId);
        }

        private IObservable<Option<Guid, KindleSynchronizationError>> RunInSync(
            Func<ICoreConnection, KindleSyncResult> syncAction,
            Guid requestId)
        {
            return KindleRequestHandler
                .HandleSingleRequestWithNotification(
                    _syncLock,
                    () => _isSynchronizing,
                    inProgress =>
                    {
                        // The field is written before OnNext, and the handler calls this while
                        // holding _syncLock, so IsSynchronizing subscribers run inside that lock.
                        _isSynchronizing = inProgress;
                        _isSynchronizingStream.OnNext(inProgress);
                    },
                    () => KindleSynchronizationError.AlreadyInProgress(requestId),
                    () => InvokeSync(syncAction, requestId));
        }

        private Option<Guid, KindleSynchronizationError> InvokeSync(
            Func<ICoreConnection, KindleSyncResult> syncAction,
            Guid requestId)
        {
            return KindleRequestHandler
                .HandleProtocolError(
                    () =>
                    {
                        // Held for the whole login, sync and logout; kept apart from the lock
                        // that guards the in-progress flag, so those checks do not wait on the sync.
                        lock (_connectionLock)
                        {
                            // Checked before a connection is created; the no-network result still
                            // completes the request normally and so clears the in-progress flag.
                            if (!_connectivity.IsConnected)
                            {
                                return Option.None<Guid, KindleSynchronizationError>(
                                    KindleSynchronizationError.NoNetwork(requestId));
                            }

                            var connection = _connectionFactory.CreateCore();
                            // Starts empty so that if login or the action throws, Logout still
                            // runs but confirms nothing. The exception then reaches
                            // HandleProtocolError after logout, unless Logout itself throws and
                            // replaces it.
                            var confirmedItems = Enumerable.Empty<Core.Comm.Packets.Requests.PublicationId>();

                            try
                            {
                                Login(connection);

                                confirmedItems = syncAction(connection).ConfirmedItems;
                            }
                            finally
                            {
                                Logout(connection, confirmedItems);
                            }
                        }

                        // Reached only when login, the action and logout all returned without
                        // throwing.
                        return Option.Some<Guid, KindleSynchronizationError>(requestId);
                    },
                    e => KindleSynchronizationError.ProtocolError(e, requestId),
                    e => KindleSynchronizationError.GeneralError(e, requestId));
        }

        private void Login(ICoreConnection connection)
        {
            this.LogDebug("Login started");

            try
            {
                _kindleConnectionLoginHandler.LoginWithStats(connection);
            }
            finally
            {
                this.LogDebug("Login finished");
            }
        }

        private KindleSyncResult SynchronizeAll(ICoreConnection connection)
        {
            this.LogDebug("SynchronizeAll started");

            // Publications are synced first because their confirmed ids are what logout sends
            // back; trash sync reuses the same connection, and the status update takes no
            // connection.
            var confirmedItems = _kindlePublicationSyncService.SynchronizePublications(connection);
            _kindleTrashSyncService.SyncTrash(connection);
            _kindlePublicationStatusService.UpdateStatuses();

            return new KindleSyncResult(confirmedItems);
        }

        private void Logout(ICoreConnection connection, System.Collections.Generic.IEnumerable<Core.Comm.Packets.Requests.PublicationId> confirmedItems)
        {
            this.LogDebug("Logout started");

            try
            {
                connection.LogoutKindle(confirmedItems);
            }
            finally
            {
                this.LogDebug("Logout finished");
            }
        }

        private KindleSyncResult SyncPublicationContent(ICoreConnection connection, Guid localId)
        {
            _kindleRealmFactory.WithRealm(realm =>
            {
                // Uses a sync service resolved against this realm instead of the injected one, so
                // the work runs on the realm WithRealm opened.
                var publicationSync = IoCContainer.Instance.ResolveWithKindleRealm<IKindlePublicationSyncService>(realm);
                publicationSync.SynchronizePublication(connection, localId);
            });

            // Confirms nothing, so logout after a single-publication sync sends an empty list.
            return new KindleSyncResult(Enumerable.Empty<Core.Comm.Packets.Requests.PublicationId>());
        }
    }
}
