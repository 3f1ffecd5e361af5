/*
 * Runs one synchronization at a time against the core server and reports the outcome as an Option
 * holding either the request id or a SynchronizationError. Synchronize maps the requested SyncType
 * to an action. RunInSync guards that action so a request made while another runs gets
 * AlreadyInProgress. InvokeSync checks the network and sign-in, opens a connection, logs in, runs
 * the action and logs out in a finally block. Subclasses supply the work for each sync type
 * through the abstract Synchronize* methods, and every result is also pushed onto
 * SyncResultStream.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Sync;

public abstract class BaseSyncManager : IBaseSyncManager
{
    private readonly IConnectionFactory _connectionFactory;
    private readonly object _sync = new object();
    /// <summary>
    /// Starts at false, and as a BehaviorSubject it replays the latest value to each new
    /// subscriber, so IsSynchronizing observers learn the current state at once.
    /// </summary>
    private readonly ISubject<bool> _isSynchronizingStream = new BehaviorSubject<bool>(false);
    /// <summary>
    /// A plain Subject, so subscribers see only results produced after they subscribe and nothing
    /// is replayed.
    /// </summary>
    private readonly ISubject<Option<Guid, SynchronizationError>> _syncResultStream = new Subject<Option<Guid, SynchronizationError>>();
    /// <summary>
    /// Marked volatile so the in-progress check given to RequestHandler reads the latest write from
    /// whichever thread made it.
    /// </summary>
    private volatile bool _isSynchronizing;

    protected BaseSyncManager(IContainer container)
    {
        Tag = GetType().FullName;
        Container = container;
        LogService = Container.Resolve<ILogService>();
        Connectivity = Container.Resolve<IConnectivity>();
        _connectionFactory = Container.Resolve<IConnectionFactory>();
        LoginHandler = Container.Resolve<IConnectionLoginHandler>();
        SettingsWriter = Container.Resolve<ISettingsWriter>();
    }

    public IObservable<bool> IsSynchronizing => _isSynchronizingStream.AsObservable();

    /// <summary>
    /// Set from the login result at the start of each sync in InvokeSync, before the sync action
    /// runs, so subclass actions can read it.
    /// </summary>
    protected bool NeedToFetchBooksToDelete { get; set; }

    protected IConnectionLoginHandler LoginHandler { get; }

    protected ISettingsWriter SettingsWriter { get; }

    protected IContainer Container { get; }

    public ILogService LogService { get; }

    protected IConnectivity Connectivity { get; }

    public string Tag { get; }

    public IObservable<Option<Guid, SynchronizationError>> Synchronize(SyncRequest syncRequest)
    {
        LogService.Debug(Tag, "Synchronize started");
        // An unknown sync type never reaches RunInSync; it becomes a single GeneralError emission
        // and touches neither the in-progress flag nor SyncResultStream.
        return DetermineSyncAction(syncRequest)
            .Match(
                action => RunInSync(action, syncRequest.RequestId),
                e => Observable.Return(Option.None<Guid, SynchronizationError>(SynchronizationError.GeneralError(e, syncRequest.RequestId))));
    }

    private Option<Func<IExtendedCoreConnection, SyncResult>, Exception> DetermineSyncAction(SyncRequest syncRequest)
    {
        switch (syncRequest.SyncType)
        {
            case SyncType.All:
                return Option.Some<Func<IExtendedCoreConnection, SyncResult>, Exception>(SynchronizeAll);
            case SyncType.ShelvesAndTrash:
                // These narrower sync steps return nothing, so OnlySyncAction wraps them to yield
                // SyncResult.EmptySyncResult() for the logout step.
                return Option.Some<Func<IExtendedCoreConnection, SyncResult>, Exception>(connection => OnlySyncAction(() => SynchronizeShelvesAndTrash(connection)));
            case SyncType.Ratings:
                return Option.Some<Func<IExtendedCoreConnection, SyncResult>, Exception>(connection => OnlySyncAction(() => SynchronizeRatings(connection)));
            case SyncType.PublicationsMeta:
                return Option.Some<Func<IExtendedCoreConnection, SyncResult>, Exception>(connection => OnlySyncAction(() => SynchronizePublicationMeta(connection)));
            case SyncType.TextFragments:
                // LocalId is read only when the action runs; if it is None, ValueOrFailure throws
                // inside InvokeSync's try block, so logout still runs and the error is mapped
                // there.
                return Option.Some<Func<IExtendedCoreConnection, SyncResult>, Exception>(connection => OnlySyncAction(() => SynchronizeTextFragments(connection, syncRequest.LocalId.ValueOrFailure())));
            default:
                return Option.None<Func<IExtendedCoreConnection, SyncResult>, Exception>(new ArgumentOutOfRangeException(nameof(syncRequest), syncRequest, "unknown sync type"));
        }
    }

    public IObservable<Option<Guid, SynchronizationError>> SyncResultStream => _syncResultStream.AsObservable();

    protected IObservable<Option<Guid, SynchronizationError>> RunInSync(Func<IExtendedCoreConnection, SyncResult> syncAction, Guid requestId)
    {
        // The same _sync object is handed to the handler and locked again in InvokeSync. The
        // setter keeps the volatile flag and the IsSynchronizing stream in step, and the trailing
        // Do pushes every emitted result, success or error, onto SyncResultStream.
        return RequestHandler.HandleSingleRequestWithNotification(
                _sync,
                () => _isSynchronizing,
                inProgress =>
                {
                    _isSynchronizing = inProgress;
                    _isSynchronizingStream.OnNext(inProgress);
                },
                () => SynchronizationError.AlreadyInProgress(requestId),
                () => InvokeSync(syncAction, requestId))
            .Do(result => _syncResultStream.OnNext(result));
    }

    protected abstract void SynchronizePublicationMeta(IExtendedCoreConnection connection);

    protected abstract void SynchronizeRatings(IExtendedCoreConnection connection);

    protected abstract void SynchronizeShelvesAndTrash(IExtendedCoreConnection connection);

    protected abstract void SynchronizeTextFragments(IExtendedCoreConnection connection, Guid localId);

    protected abstract SyncResult SynchronizeAll(ICoreConnection connection);

    private Option<Guid, SynchronizationError> InvokeSync(Func<IExtendedCoreConnection, SyncResult> syncAction, Guid requestId)
    {
        // Exceptions escaping the lambda, including those rethrown below, are turned into errors
        // by the two factories: one builds a ProtocolError, the other a GeneralError.
        return RequestHandler.HandleProtocolError(
            () =>
            {
                lock (_sync)
                {
                    // When offline, the sync fails with NoNetwork before any connection is
                    // created.
                    if (!Connectivity.IsConnected)
                    {
                        return Option.None<Guid, SynchronizationError>(SynchronizationError.NoNetwork(requestId));
                    }

                    // With nobody signed in there is no account to sync: nothing is asked of the server.
                    if (!Container.Resolve<ISettingsReader>().GetSettings(config => config.IsUserLoggedIn))
                    {
                        return Option.Some<Guid, SynchronizationError>(requestId);
                    }

                    // Created outside the try, so a failure here skips logout; once this line
                    // succeeds, the finally block logs out.
                    var connection = _connectionFactory.CreateCore();

                    // These start empty so that if login or the action throws, logout still
                    // receives non-null, empty lists.
                    var confirmedDownloads = Enumerable.Empty<Core.Comm.Packets.Requests.PublicationId>();
                    var booksToRemove = Enumerable.Empty<long>();
                    try
                    {
                        NeedToFetchBooksToDelete = Login(connection);
                        var result = syncAction(connection);
                        confirmedDownloads = result.ConfirmedDownloads;
                        booksToRemove = result.BooksToRemove;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Each of these handlers only publishes an app-wide event and rethrows,
                        // leaving the error mapping to HandleProtocolError.
                        SynchronizeEvents.UnauthorizedAccessError.Publish();
                        throw;
                    }
                    catch (ProtocolException ex) when (ex.IsWrongPasswordError())
                    {
                        SynchronizeEvents.WrongPasswordError.Publish();
                        throw;
                    }
                    catch (Exception ex) when(ex.HasSslHandshakeInnerException())
                    {
                        SynchronizeEvents.SslHandshakeError.Publish();
                        throw;
                    }
                    finally
                    {
                        // Runs on success and failure alike, passing the lists taken from the
                        // action's result, or the empty defaults if it never returned.
                        Logout(Option.Some<ICoreConnection>(connection), booksToRemove, confirmedDownloads);
                    }

                    return Option.Some<Guid, SynchronizationError>(requestId);
                }
            },
            e => SynchronizationError.ProtocolError(e, requestId),
            e => SynchronizationError.GeneralError(e, requestId));
    }

    private bool Login(ICoreConnection connection)
    {
        return LoginHandler.LoginWithStats(connection);
    }

    private void Logout(Option<ICoreConnection> connection, IEnumerable<long> booksToRemove, IEnumerable<Core.Comm.Packets.Requests.PublicationId> confirmedDownloads)
    {
        // Null lists are rejected before any logout call; when thrown from InvokeSync's finally
        // block, this exception replaces any exception already in flight.
        if (booksToRemove == null)
        {
            throw new ArgumentNullException(nameof(booksToRemove));
        }

        if (confirmedDownloads == null)
        {
            throw new ArgumentNullException(nameof(confirmedDownloads));
        }

        LogService.Debug(Tag, "Logout started");
        connection.MatchSome(conn => conn.Logout(booksToRemove, confirmedDownloads));
        LogService.Debug(Tag, "Logout disconnected");

        LogService.Debug(Tag, " Logout finished");
    }

    /// <summary>
    /// Adapts a void sync step to the SyncResult shape that InvokeSync expects.
    /// </summary>
    protected static SyncResult OnlySyncAction(Action syncAction)
    {
        syncAction();
        return SyncResult.EmptySyncResult();
    }
}
