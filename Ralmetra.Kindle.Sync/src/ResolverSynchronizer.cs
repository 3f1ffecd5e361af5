/*
 * Keeps the resolver-supplied server configuration fresh in two stages. Sync asks the resolver,
 * using the stored user's credentials or else the stored country code, and keeps the response as
 * pending data in the resolver properties. Init turns pending data into a server config and saves
 * it to the database when it is newer than the current data. A ServerConfigStored event then
 * clears the pending data and copies the new expiration date into the current one. Init must run
 * before Sync, and each Sync reports exactly one Some(Unit) or None(error) on SyncResultStream.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Model.Enums;
using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Db;
using static Ralmetra.Kindle.Common.Db.Events.AppConfigEvents;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Sync.Errors;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Optional.Unsafe;
using ResolverResponse = Ralmetra.Api.Auth.Model.Models.ResolverResponse;

namespace Ralmetra.Kindle.Sync
{
    public class ResolverSynchronizer : IResolverSynchronizer, IDisposable
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IResolverProperties _resolverProperties;
        private readonly IKindleDatabase _database;

        /// <summary>
        /// Set and cleared inside the task that SyncInternal runs, and read by Sync on the caller's
        /// thread.
        /// </summary>
        private volatile bool _isSynchronizing;
        /// <summary>
        /// Sync throws until Init has finished its pending-data step.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Assigning a new Disposable disposes the previous one, so calling Init again keeps a
        /// single subscription.
        /// </summary>
        private readonly SerialDisposable _serverConfigStoredSubscription = new SerialDisposable();
        /// <summary>
        /// A plain Subject, so subscribers see only results emitted after they subscribe.
        /// </summary>
        private readonly ISubject<Option<Unit, ResolverSyncError>> _syncResultStream = new Subject<Option<Unit, ResolverSyncError>>();

        public IObservable<Option<Unit, ResolverSyncError>> SyncResultStream => _syncResultStream.AsObservable();

        public ResolverSynchronizer(IConnectionFactory connectionFactory, IResolverProperties resolverProperties, IKindleDatabase database)
        {
            _connectionFactory = connectionFactory;
            _resolverProperties = resolverProperties;
            _database = database;
        }

        public void Init()
        {
            this.LogDebug("Init started");
            _serverConfigStoredSubscription.Disposable = EventsHub.EventsStream<ServerConfigStored>()
                .Select(e => e.ServerConfig)
                .RunInTask()
                .Subscribe(HandleServerConfigStored);

            // The ServerConfigStored subscription is already in place when pending data is saved
            // here.
            TryStorePending();
            // Set only after TryStorePending returns, so if that step throws, Sync keeps refusing.
            _isInitialized = true;
        }

        private void HandleServerConfigStored(ServerConfig serverConfig)
        {
            this.LogDebug($"HandleServerConfigStored {serverConfig}");
            // The pending data is cleared and its expiration becomes the current one, which
            // promotes pending to current.
            _resolverProperties.ClearPending();
            _resolverProperties.UpdateExpirationDate(serverConfig.ExpirationDate);
        }

        private void TryStorePending()
        {
            // For example, a pending expiry of tomorrow with no current expiry counts as newer,
            // because the missing current date is treated as MinValue.
            if (!IsPendingDataNewer())
            {
                this.LogDebug("TryStorePending IsPendingDataNewer is false.");
                return;
            }

            _resolverProperties
                .CreateServerConfigFromPending()
                .MatchSome(serverConfig =>
                {
                    // The certificate name is switched to the new base address before the config
                    // is saved.
                    Ralmetra.Core.Comm.Client.Http.Security.SslCoreWrapper.CertificateServerName = serverConfig.BaseAddress;
                    _database.SaveServerConfig(serverConfig);
                });
        }

        private bool IsPendingDataNewer()
        {
            // With no pending expiration the result is false, so nothing is stored.
            return _resolverProperties
                .PendingExpirationDate
                .Map(pendingExpDate => pendingExpDate > _resolverProperties.ExpirationDate.ValueOr(DateTimeOffset.MinValue))
                .ValueOr(false);
        }

        public void Sync()
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Call Init first");
            }

            // The checks run in a fixed order: a running sync first, then unexpired current data,
            // then unexpired pending data. Each refusal emits its own error and returns without
            // contacting the resolver.
            if (_isSynchronizing)
            {
                _syncResultStream.OnNext(default(Unit).None(ResolverSyncError.AlreadyInProgress));
                return;
            }

            // For example, a current expiration one hour ahead gives ExistingDataUnexpired, and no
            // current expiration means this check does not block.
            if (IsCurrentDataUnexpired())
            {
                _syncResultStream.OnNext(default(Unit).None(ResolverSyncError.ExistingDataUnexpired));
                return;
            }

            // Pending data that has not yet been promoted but is still valid also prevents a new
            // request.
            if (IsPendingDataUnexpired())
            {
                _syncResultStream.OnNext(default(Unit).None(ResolverSyncError.PendingDataUnexpired));
                return;
            }

            // The single result of the background run is forwarded to SyncResultStream.
            SyncInternal().RunInTask().Subscribe(_syncResultStream.OnNext);
        }

        private IObservable<Option<Unit, ResolverSyncError>> SyncInternal()
        {
            return ObservableFactory.CreateSingle(async () =>
            {
                this.LogDebug("SyncInternal started");
                try
                {
                    // The finally block clears the flag whether the request succeeds or throws.
                    _isSynchronizing = true;
                    var responseOption = (await RequestResolver()).SomeNotNull();
                    return ProcessResolverResponse(responseOption);
                }
                catch (Exception e)
                {
                    // Exceptions from the request or from storing the response become GeneralError
                    // instead of propagating to subscribers.
                    return default(Unit).None(ResolverSyncError.GeneralError(e));
                }
                finally
                {
                    _isSynchronizing = false;
                    this.LogDebug("SyncInternal finished");
                }
            });
        }

        private bool IsCurrentDataUnexpired()
        {
            return _resolverProperties.ExpirationDate.Match(
                expDate => expDate > DateTimeOffset.Now,
                () => false);
        }

        private bool IsPendingDataUnexpired()
        {
            return _resolverProperties.PendingExpirationDate.Match(
                expDate => expDate > DateTimeOffset.Now,
                () => false);
        }

        private async Task<ResolverResponse> RequestResolver()
        {
            var resolver = _connectionFactory.CreateResolver();
            // When a user is stored, the resolver is queried with their login and password, with
            // null values sent as empty strings. Without a user it is queried with the app's
            // stored country ISO code.
            return await _database.User.SomeNotNull()
                .Map(user =>
                {
                    var login = user.Login.SomeNotNull().ValueOr(string.Empty);
                    var password = user.Password.SomeNotNull().ValueOr(string.Empty);
                    return resolver.ResolveUser(login, password, MobileOperatingSystem.Android);
                })
                .ValueOr(() =>
                {
                    var countryIso = _database.App.CountryIsoCode;
                    return resolver.ResolveCountry(countryIso, MobileOperatingSystem.Android);
                });
        }

        /// <summary>
        /// A non-null response is only stored as pending and becomes the server config at a later
        /// Init. A null response gives ResolverEmptyResponse.
        /// </summary>
        private Option<System.Reactive.Unit, ResolverSyncError> ProcessResolverResponse(Option<ResolverResponse> resolverResponse)
        {
            var statusResult = resolverResponse.Map(response =>
            {
                _resolverProperties.StoreAsPending(response);
                return System.Reactive.Unit.Default.Some<System.Reactive.Unit, ResolverSyncError>();
            });

            return statusResult.ValueOr(() => System.Reactive.Unit.Default.None(ResolverSyncError.ResolverEmptyResponse));
        }

        public void Dispose()
        {
            // Ends the ServerConfigStored subscription.
            _serverConfigStoredSubscription.Dispose();
        }
    }
}
