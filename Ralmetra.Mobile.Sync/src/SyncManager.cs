/*
 * Runs client synchronization over a server connection. Each entry point opens a Realm through the
 * realm factory, resolves sync services bound to that realm from the container, and calls them in
 * a fixed order. The full sync pulls publications first, then meta, shelves, trash, ratings and
 * formats, then possibly the removal list, and afterwards stores the new last-sync time. The
 * narrower overrides each run one group of services inside a timing wrapper. The removal list is
 * fetched only while the inherited NeedToFetchBooksToDelete flag is set, and a successful fetch
 * clears it.
 */
using System.Diagnostics;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Publications;
using Ralmetra.Mobile.Sync.Publications.Formats;
using Ralmetra.Mobile.Sync.Publications.Meta;
using Ralmetra.Mobile.Sync.Publications.Rating;
using Ralmetra.Mobile.Sync.Shelves;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Realms;

namespace Ralmetra.Mobile.Sync;

public class SyncManager : BaseSyncManager, ISyncManager
{
    /// <summary>
    /// Singleton built from the global IoC container on first access.
    /// </summary>
    public static ISyncManager Instance => Lazy.Value;
    
    private readonly IRealmFactory _realmFactory;
    private readonly ISettingsReader _settingsReader;
    
    /// <summary>
    /// A Lazy built from a factory uses thread-safe execution-and-publication mode by default, so
    /// concurrent first calls share one instance.
    /// </summary>
    private static readonly Lazy<ISyncManager> Lazy = new(() => new SyncManager(IoCContainer.Instance));

    private SyncManager(IContainer container)
        : base(container)
    {
        _realmFactory = Container.Resolve<IRealmFactory>();
        _settingsReader = Container.Resolve<ISettingsReader>();
    }
    
    /// <summary>
    /// Builds a separate instance from the given container, bypassing the shared singleton.
    /// </summary>
    public static ISyncManager Create(IContainer container) => new SyncManager(container);
    
    /// <summary>
    /// Runs every sync step in one realm scope and returns the confirmed downloads plus any
    /// publication ids to remove.
    /// </summary>
    protected override SyncResult SynchronizeAll(ICoreConnection connection)
    {
        var stopwatch = Stopwatch.StartNew();
        LogService.Debug(Tag, "Synchronize started");

        var result = _realmFactory.WithRealm(realm =>
        {
            var publicationSyncService = Container.ResolveWithRealm<IPublicationSyncService>(realm);
            var shelvesSyncService = Container.ResolveWithRealm<IShelvesSyncService>(realm);
            var publicationMetaSyncService = Container.ResolveWithRealm<IPublicationMetaSyncService>(realm);
            var publicationRatingSyncService = Container.ResolveWithRealm<IPublicationRatingSyncService>(realm);
            var formatsSyncService = Container.ResolveWithRealm<IAvailableFormatsSyncService>(realm);
            
            // ToList runs the enumeration once while the realm is open, so the result can be
            // reused by the formats step and returned after WithRealm ends.
            var downloads = publicationSyncService.SynchronizePublications(connection).ToList();
            
            publicationMetaSyncService.SyncMeta(connection);
            shelvesSyncService.SyncShelves(connection);
            
            _settingsReader.GetSettings(config => config.LastSync).MatchSome(_ =>
            {
                Container.ResolveWithRealm<ITrashSyncService>(realm).SyncTrash(connection);
            });
            
            publicationRatingSyncService.SyncRating(connection);
            // Formats are synced only for the document ids of the publications returned above.
            this.Benchmark("Formats sync", () => formatsSyncService.SyncPublications(downloads.Select(x => x.DocumentId)));
            
            var booksToRemove = FetchBooksToDeleteIfNeeded(connection, realm);

            // Returned as a tuple so both values leave the realm scope together.
            return (downloads, booksToRemove);
        });
        
        var (downloads, booksToRemove) = result;
        
        // Reached only after the realm block completes without throwing, so a failed sync leaves
        // the previous last-sync time in place.
        SettingsWriter.WriteSettings(config => config.UpdateLastSync(DateTimeOffset.Now.Some()));
        
        stopwatch.Stop();
        LogService.Debug(Tag, $"Synchronize finished in {stopwatch.ElapsedMilliseconds} ms");

        return SyncResult.FullSyncResult(downloads, booksToRemove);
    }
    
    /// <summary>
    /// Syncs only publication meta in its own realm scope, timed under the given label.
    /// </summary>
    protected override void SynchronizePublicationMeta(IExtendedCoreConnection connection)
    {
        this.Benchmark("Synchronize meta", () =>
        {
            _realmFactory.WithRealm(realm =>
            {
                var metaSyncService = Container.ResolveWithRealm<IPublicationMetaSyncService>(realm);
                metaSyncService.SyncMeta(connection);
            });
        });
    }
    
    /// <summary>
    /// Syncs only ratings in its own realm scope.
    /// </summary>
    protected override void SynchronizeRatings(IExtendedCoreConnection connection)
    {
        this.Benchmark("Synchronize ratings", () =>
        {
            _realmFactory.WithRealm(realm =>
            {
                var ratingSync = Container.ResolveWithRealm<IPublicationRatingSyncService>(realm);
                ratingSync.SyncRating(connection);
            });
        });
    }
    
    /// <summary>
    /// Syncs shelves and then trash. Unlike the full sync, trash here does not depend on a stored
    /// last-sync time.
    /// </summary>
    protected override void SynchronizeShelvesAndTrash(IExtendedCoreConnection connection)
    {
        this.Benchmark("Synchronize shelves", () =>
        {
            _realmFactory.WithRealm(realm =>
            {
                var shelvesSync = Container.ResolveWithRealm<IShelvesSyncService>(realm);
                var trashSync = Container.ResolveWithRealm<ITrashSyncService>(realm);
                
                shelvesSync.SyncShelves(connection);
                trashSync.SyncTrash(connection);
            });
        });
    }
    
    /// <summary>
    /// Syncs text fragments for the single publication identified by localId.
    /// </summary>
    protected override void SynchronizeTextFragments(IExtendedCoreConnection connection, Guid localId)
    {
        this.Benchmark($"Synchronize text fragments for publication with Id = {localId}", () =>
        {
            _realmFactory.WithRealm(realm =>
            {
                var textFragmentSyncService = Container.ResolveWithRealm<ITextFragmentSyncService>(realm);
                textFragmentSyncService.SyncTextFragment(connection, localId);
            });
        });
    }
    
    /// <summary>
    /// Public entry point that hands the private overload to the inherited RunInSync together with
    /// requestId.
    /// </summary>
    public IObservable<Option<Guid, SynchronizationError>> SyncPublicationContent(Guid localId, Guid requestId) => 
        RunInSync(connection => SyncPublicationContent(connection, localId), requestId);
    
    /// <summary>
    /// Syncs one publication, then its meta, then its text fragments, and finally the removal list
    /// if needed. The result carries no confirmed downloads.
    /// </summary>
    private SyncResult SyncPublicationContent(IExtendedCoreConnection connection, Guid localId)
    {
        var booksToRemove = _realmFactory.WithRealm(realm =>
        {
            var syncService = Container.ResolveWithRealm<IPublicationSyncService>(realm);
            var metaSyncService = Container.ResolveWithRealm<IPublicationMetaSyncService>(realm);
            var textFragmentSyncService = Container.ResolveWithRealm<ITextFragmentSyncService>(realm);

            syncService.SyncPublication(connection, localId);
            metaSyncService.SyncPublicationMeta(connection, localId);
            textFragmentSyncService.SyncTextFragment(connection, localId);

            return FetchBooksToDeleteIfNeeded(connection, realm);
        });

        return SyncResult.BooksToRemoveResult(booksToRemove);
    }

    /// <summary>
    /// Returns publication ids to remove, or an empty sequence when the flag is clear.
    /// </summary>
    private IEnumerable<long> FetchBooksToDeleteIfNeeded(ICoreConnection connection, Realm realm)
    {
        LogService.Debug(Tag, $"{nameof(FetchBooksToDeleteIfNeeded)}: {NeedToFetchBooksToDelete}");
        if (!NeedToFetchBooksToDelete)
        {
            return [];
        }

        // ToList completes the query before the count is logged and the flag is cleared. If
        // SyncForRemoval throws, the flag stays set and a later sync tries again.
        var toDelete = Container.ResolveWithRealm<IRemovePublicationSyncService>(realm).SyncForRemoval(connection).ToList();
        LogService.Debug(Tag, $"{nameof(FetchBooksToDeleteIfNeeded)} BooksToDelete count: {toDelete.Count}");
        NeedToFetchBooksToDelete = false;
        return toDelete;
    }
}
