/*
 * Keeps the resolver's server configuration current. Sync asks the resolver service for the
 * configuration of the user's country and platform and stores the answer as pending. Init promotes
 * pending data to the saved server config when it expires later than the current data. Sync pushes
 * its results to SyncResultStream instead of returning them. A ServerConfigStored event, handled
 * through RunInTask, clears pending data and records the stored config's expiration date, and Init
 * must run before Sync.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Properties;
using static Ralmetra.Mobile.Db.Events.AppConfigEvents;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;

namespace Ralmetra.Mobile.Sync;

public class ResolverSynchronizer : IResolverSynchronizer, IDisposable
{
    /// <summary>
    /// Holds the event subscription made in Init; assigning a new one disposes the previous one,
    /// and Dispose ends it.
    /// </summary>
    private readonly SerialDisposable _serverConfigStoredSubscription = new();
    private readonly IConnectionFactory _connectionFactory;
    private readonly IConnectivity _connectivity;
    private readonly IPlatformInfo _platformInfo;
    private readonly IResolverProperties _resolverProperties;
    private readonly ISettingsReader _settingsReader;
    private readonly ISettingsWriter _settingsWriter;
    private readonly ISubject<Option<Unit, ResolverSyncError>> _syncResultStream = new Subject<Option<Unit, ResolverSyncError>>();

    /// <summary>
    /// Set and cleared inside SyncInternal's async body; volatile so the check in Sync sees the
    /// latest write made from the task.
    /// </summary>
    private volatile bool _isSynchronizing;
    private bool _isInitialized;

    public ResolverSynchronizer(IContainer container)
    {
        _connectionFactory = container.Resolve<IConnectionFactory>();
        _connectivity = container.Resolve<IConnectivity>();
        _platformInfo = container.Resolve<IPlatformInfo>();
        _resolverProperties = container.Resolve<IResolverProperties>();
        _settingsReader = container.Resolve<ISettingsReader>();
        _settingsWriter = container.Resolve<ISettingsWriter>();
    }

    public IObservable<Option<Unit, ResolverSyncError>> SyncResultStream => _syncResultStream.AsObservable();

    public void Init()
    {
        this.LogDebug("Init started");
        _serverConfigStoredSubscription.Disposable = EventsHub.EventsStream<ServerConfigStored>()
            .Select(e => e.ServerConfig)
            .RunInTask()
            .Subscribe(HandleServerConfigStored);
        // Subscribing before this call means a ServerConfigStored event that follows the save
        // below is handled by HandleServerConfigStored.
        TryStorePending();
        _isInitialized = true;
    }

    private void HandleServerConfigStored(ServerConfig serverConfig)
    {
        this.LogDebug($"{nameof(HandleServerConfigStored)} {serverConfig}");
        _resolverProperties.ClearPending();
        _resolverProperties.UpdateExpirationDate(serverConfig.ExpirationDate);
    }

    private void TryStorePending()
    {
        if (!IsPendingDataNewer())
        {
            this.LogDebug("TryStorePending IsPendingDataNewer is false.");
            return;
        }

        _resolverProperties.CreateServerConfigFromPending()
            .MatchSome(serverConfig =>
            {
                // The certificate server name is set to the pending base address before the config
                // is written.
                Core.Comm.Client.Http.Security.SslCoreWrapper.CertificateServerName = serverConfig.BaseAddress;
                _settingsWriter.WriteSettings(ac => ac.SaveServerConfig(serverConfig));
            });
    }

    private bool IsPendingDataNewer()
    {
        // A missing current expiration counts as DateTimeOffset.MinValue, and a missing pending
        // expiration yields false. For example, pending data expiring later with no current date
        // returns true, while a pending date equal to the current one returns false because the
        // comparison is strict.
        return _resolverProperties.PendingExpirationDate.Map(
                pendingExpDate => pendingExpDate > _resolverProperties.ExpirationDate.ValueOr(DateTimeOffset.MinValue)).
            ValueOr(false);
    }

    /// <summary>
    /// Checks run in this order, and each failure emits its error on SyncResultStream and returns:
    /// already synchronizing, current data still valid, pending data still valid, then no
    /// connection. With an unexpired current config, no network request is made even when pending
    /// data is absent.
    /// </summary>
    public void Sync()
    {
        if (!_isInitialized)
        {
            throw new InvalidOperationException("Call Init first");
        }
        if (_isSynchronizing)
        {
            _syncResultStream.OnNext(
                Option.None<Unit, ResolverSyncError>(ResolverSyncError.AlreadyInProgress));
            return;
        }

        if (IsCurrentDataUnexpired())
        {
            _syncResultStream.OnNext(
                Option.None<Unit, ResolverSyncError>(ResolverSyncError.ExistingDataUnexpired));
            return;
        }

        if (IsPendingDataUnexpired())
        {
            _syncResultStream.OnNext(
                Option.None<Unit, ResolverSyncError>(ResolverSyncError.PendingDataUnexpired));
            return;
        }

        if (!_connectivity.IsConnected)
        {
            _syncResultStream.OnNext(Option.None<Unit, ResolverSyncError>(ResolverSyncError.NoNetworkAvailable));
            return;
        }

        // The outcome of a started sync, success or mapped error, is emitted on the same stream.
        SyncInternal()
            .RunInTask()
            .Subscribe(result =>
            {
                _syncResultStream.OnNext(result);
            });
    }

    private IObservable<Option<Unit, ResolverSyncError>> SyncInternal()
    {
        return ObservableFactory.CreateSingle(async () =>
        {
            this.LogDebug("SyncInternal started");
            try
            {
                _isSynchronizing = true;
                var resolverResponse = await RequestResolver();
                return ProcessResolverResponse(resolverResponse.SomeNotNull());
            }
            catch (Exception e)
            {
                // Any exception from the resolver call or from storing the response becomes
                // GeneralError, and the finally block lowers the flag on every path.
                return Option.None<Unit, ResolverSyncError>(ResolverSyncError.GeneralError(e));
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
        return _resolverProperties.ExpirationDate.Match(expDate => expDate > DateTimeOffset.Now,
            () => false);
    }

    private bool IsPendingDataUnexpired()
    {
        return _resolverProperties.PendingExpirationDate.Match(expDate => expDate > DateTimeOffset.Now,
            () => false);
    }

    private async Task<ResolverResponse> RequestResolver()
    {
        var api = _connectionFactory.CreateResolver();
        var country = _settingsReader.GetSettings(s => s.Country);
        return await api.ResolveCountry(country.ToIsoCode(), _platformInfo.ToMobileOperatingSystem());
    }

    private Option<Unit, ResolverSyncError> ProcessResolverResponse(
        Option<ResolverResponse> resolverResponse)
    {
        // A null response becomes ResolverEmptyResponse. A non-null one is stored only as pending,
        // and this class applies pending data to the saved config only in TryStorePending during
        // Init.
        return resolverResponse.Map(response =>
        {
            _resolverProperties.StoreAsPending(response);
            return Option.Some<Unit, ResolverSyncError>(Unit.Default);
        }).ValueOr(() => Option.None<Unit, ResolverSyncError>(ResolverSyncError.ResolverEmptyResponse));
    }

    public void Dispose()
    {
        _serverConfigStoredSubscription.Dispose();
    }
}
