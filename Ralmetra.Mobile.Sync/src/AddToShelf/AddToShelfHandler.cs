/*
 * Buys a publication by its remote id and then runs full syncs until the publication exists in the
 * local database; if it is already there, the call succeeds at once without buying. Results are
 * Option values emitted from observables: Some(Unit) on success, or None carrying an
 * AddToShelfError. BuyPublication checks local state and connectivity, TryToBuyPublication calls
 * IBuyHandler, and PerformSync drives the syncs. PerformSync subscribes to the sync manager's
 * result stream, filtered by a fresh request id, before asking for the first sync. It allows up to
 * two repeat syncs, either on a sync error or when the publication is still missing.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;

namespace Ralmetra.Mobile.Sync.AddToShelf;

/// <summary>
/// UnableToBuyPublication covers a non-OK or null buy response and any buy exception other than
/// already bought; SyncError and PublicationMissing are reported only after the sync retries run
/// out.
/// </summary>
public enum AddToShelfError
{
    NoNetworkConnection,
    UnableToBuyPublication,
    SyncError,
    PublicationMissing
}

public interface IAddToShelfHandler
{
    /// <summary>
    /// Emits Some(Unit) when the publication is, or becomes, present locally; otherwise emits None
    /// with the reason.
    /// </summary>
    IObservable<Option<Unit, AddToShelfError>> BuyPublication(long id);
}

public class AddToShelfHandler : IAddToShelfHandler
{
    /// <summary>
    /// Checked before buying and again before the first sync request.
    /// </summary>
    private readonly IConnectivity _connectivity;
    private readonly IBuyHandler _buyHandler;
    private readonly ISyncRequestController _syncRequestController;
    private readonly ISyncManager _syncManager;
    private readonly IRealmFactory _realmFactory;

    public AddToShelfHandler(IConnectivity connectivity, IBuyHandler buyHandler,
        ISyncRequestController syncRequestController, ISyncManager syncManager, IRealmFactory realmFactory)
    {
        _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        _buyHandler = buyHandler ?? throw new ArgumentNullException(nameof(buyHandler));
        _syncRequestController = syncRequestController ?? throw new ArgumentNullException(nameof(syncRequestController));
        _syncManager = syncManager ?? throw new ArgumentNullException(nameof(syncManager));
        _realmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
    }

    public IObservable<Option<Unit, AddToShelfError>> BuyPublication(long id)
    {
        // Defer runs the local lookup and the connectivity check at subscription time, so each
        // subscriber gets a fresh decision rather than one taken when BuyPublication was called.
        return Observable.Defer(() =>
        {
            var localId = GetPublicationLocalId(id);
            // Already in the local database: nothing is bought or synced.
            if (localId.HasValue)

            {
                return Observable.Return(Option.Some<Unit, AddToShelfError>(Unit.Default));
            }

            if (!_connectivity.IsConnected)
                return Observable.Return(
                    Option.None<Unit, AddToShelfError>(AddToShelfError.NoNetworkConnection));

            // The buy outcome, success or error, is passed on to PerformSync.
            return TryToBuyPublication(id)
                .SelectMany(res => PerformSync(res, id));
        });
    }

    private IObservable<Option<Unit, AddToShelfError>> TryToBuyPublication(long id)
    {
        return ObservableFactory.CreateSingle(() =>
        {
            // true is passed as onlyUnlimited, per the IBuyHandler signature.
            var result = _buyHandler.StartTransaction(id, true);

            return result.Match(response =>
                {
                    // The property pattern also fails for a null response, so null is treated as a
                    // failed purchase.
                    if (response is not {Status: Core.Comm.Packets.Responses.Catalogue.BuyStatus.OK})
                    {
                        this.LogWarning($"{nameof(BuyPublication)} - unable to buy publication - {nameof(response)}-{response}");
                        return Option.None<Unit, AddToShelfError>(AddToShelfError.UnableToBuyPublication);
                    }

                    return Option.Some<Unit, AddToShelfError>(Unit.Default);
                },
                ex =>
                {
                    this.LogWarning($"BuyPublication - unable to buy ebook", ex);

                    // An already-bought error counts as success, so the sync still runs and can
                    // bring the owned publication into the local database.
                    if (ex.IsItemAlreadyBoughtError())
                    {
                        this.LogDebug($"user already bought book, try to sync shelf");
                        return Option.Some<Unit, AddToShelfError>(Unit.Default);
                    }

                    return Option.None<Unit, AddToShelfError>(AddToShelfError.UnableToBuyPublication);
                });
        });
    }

    private IObservable<Option<Unit, AddToShelfError>> PerformSync(Option<Unit, AddToShelfError> res, long id)
    {
        return res.MapToObservable(
            (_, obs) =>
            {
                // Holds the sync result subscription and is returned as the teardown for this
                // observer.
                var disposable = new SerialDisposable();

                // Rechecked after buying; when offline, no sync is requested and the observer gets
                // NoNetworkConnection.
                if (!_connectivity.IsConnected)
                {
                    obs.PublishOptionError(AddToShelfError.NoNetworkConnection);
                    return disposable;
                }

                // Retry budget shared by both result branches: one initial sync plus up to two
                // repeats. Example: three unsuccessful results in a row see counter 2, then 1,
                // then 0, and the third one publishes the error.
                var counter = 2;

                // The fresh id ties this call's sync requests to their results; retries reuse it
                // so the filter below still matches.
                var syncRequestId = Guid.NewGuid();

                // Subscribed before the first RequestSyncAll so the first result cannot be missed.
                disposable.Disposable = _syncManager.SyncResultStream
                    .Where(x => x.HasRequestId(syncRequestId))
                    .ThrottleOnTask(TimeSpan.FromMilliseconds(200))
                    .Subscribe(syncResult =>
                    {
                        syncResult.Match(
                            _ =>
                            {
                                var publicationLocalId = GetPublicationLocalId(id);
                                // True when the publication now has a local id.
                                if (publicationLocalId.Map(x => true).ValueOr(false))
                                {
                                    obs.PublishOptionValue(Unit.Default);
                                    return;
                                }

                                if (counter > 0)
                                {
                                    counter--;
                                    _syncRequestController.RequestSyncAll(syncRequestId);
                                    return;
                                }

                                this.LogWarning($"PerformSync - publication not on shelf after sync");
                                obs.PublishOptionError(AddToShelfError.PublicationMissing);
                            },
                            error =>
                            {
                                if (counter > 0)
                                {
                                    counter--;
                                    _syncRequestController.RequestSyncAll(syncRequestId);
                                    return;
                                }

                                this.LogWarning($"{nameof(PerformSync)} sync error: {error}");
                                obs.PublishOptionError(AddToShelfError.SyncError);
                            });
                    });

                // Starts the first sync only once the subscription is in place.
                _syncRequestController.RequestSyncAll(syncRequestId);

                return disposable;
            });
    }

    private Option<Guid> GetPublicationLocalId(long remoteId)
    {
        // Returns None when no publication with this remote id exists locally; used both to skip
        // buying and to confirm success after a sync.
        return _realmFactory.UseRepository<IPublicationRepository, Option<Guid>>(repo =>
        {
            var publication = repo.GetPublicationByRemoteId(remoteId);
            return publication.Map(p => p.LocalId);
        });
    }
}
