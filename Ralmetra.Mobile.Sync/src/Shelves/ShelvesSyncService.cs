/*
 * Runs a two-way shelf sync over a core connection. Locally modified shelves become sync items,
 * and their ids are sent to the server, which answers which shelves to export and which remote
 * shelves to import. Exported shelves are sent, the returned ids are written back to local
 * shelves, and then remote updates are imported. Finally, local shelves are marked up to date
 * using the read and sync timestamps, and the shelves sync date is stored. Any failure is logged
 * and rethrown, which skips the up-to-date step.
 */
using System.Diagnostics;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Sync.Extensions;
using Realms;

namespace Ralmetra.Mobile.Sync.Shelves;

internal class ShelvesSyncService : IShelvesSyncService
{
    private readonly ILogService _logService;
    private readonly ISyncShelvesRepository _shelfRepository;
    private readonly ISettingsRepository _settingsRepository;

    protected string Tag => GetType().FullName;

    public ShelvesSyncService(Realm realm, ILogService logService, IRealmFactory realmFactory)
    {
        _logService = logService;
        _settingsRepository = realmFactory.GetRealmRepository<ISettingsRepository>(realm);
        _shelfRepository = realmFactory.GetRealmRepository<ISyncShelvesRepository>(realm);
    }

    /// <summary>
    /// Builds the outgoing item for one shelf. Id, removal flag and edit time are always set; name
    /// and publications are added only for shelves that are not removed.
    /// </summary>
    private static ShelfSyncItem CreateSyncItem(IShelf shelf)
    {
        var res = new ShelfSyncItem(shelf.UniqueId)
        {
            Removed = shelf.IsRemoved,
            ModificationTimestamp = shelf.EditTime
        };
        if (shelf.IsRemoved) return res;
        // The name is sent only when the shelf is flagged as renamed; otherwise the field is an
        // empty string.
        res.NewName = shelf.IsRenamed ? shelf.Name : string.Empty;
        foreach (var pub in shelf.Publications)
        {
            // Only remote publications are listed, by remote id and version. Platform extensions,
            // manual, local-only and sample publications are left out of the shelf's contents.
            if (pub.IsPlatformExtension || pub.IsManual || pub.IsLocalOnly || pub.IsSample) continue;
            res.addItem(pub.RemoteId, pub.Version);
        }

        return res;
    }

    public void SyncShelves(ICoreConnection connection)
    {
        var stopWatch = Stopwatch.StartNew();
        _logService.Debug(Tag, "synchronize started");

        try
        {
            // Taken before the local modified shelves are read, so an edit made after the read
            // carries a later edit time.
            var readTimeStamp = DateTimeOffset.Now;
            var syncItems = PrepareShelvesToSync(connection);
            // Taken after the sync list is fetched but before export and import, so edits made
            // during this sync carry a later edit time than the recorded sync date. A shelf edited
            // between the two stamps was not sent and stays modified.
            var syncTimeStamp = DateTimeOffset.Now;
            // Export runs only when the server asked for at least one local shelf.
            if (syncItems.ToAdd.Any())
            {
                var exportStopWatch = Stopwatch.StartNew();
                var exportResponse = connection.Export(syncItems.ToAdd.Cast<AbstractSyncItem>().ToList());
                exportStopWatch.Stop();
                _logService.Debug(Tag, $"synchronize export response received in {exportStopWatch.ElapsedMilliseconds} ms");

                // Only ShelfExport responses are used, grouped by shelf name with their ids as
                // values. For example, two responses for shelf A with ids 5 and 7 give one group A
                // → [5, 7].
                if (exportResponse.Any())
                    UpdateLocalShelves(exportResponse
                        .Where(x => x.Type == CustomSyncType.ShelfExport)
                        .Cast<ShelfExportResp>()
                        .GroupBy(x => x.ShelfName, s => s.Id));
            }

            // The import call also runs when only exports happened, but ImportShelvesFromServer
            // applies its response only when this request listed shelves to import.
            if (syncItems.Import.NeedsImport || syncItems.ToAdd.Any())
                ImportShelvesFromServer(connection, syncItems.Import);

            // Exported shelves flagged as removed are passed separately, by unique name, to the
            // repository's up-to-date step.
            var removedItemsUniqueIds = syncItems.ToAdd.Where(x => x.Removed).Select(x => x.UniqueName);

            SetUpToDate(syncTimeStamp, removedItemsUniqueIds, readTimeStamp);
        }
        catch (Exception e)
        {
            _logService.Warning(Tag, "error during shelf sync", e);
            throw;
        }
        finally
        {
            stopWatch.Stop();
            _logService.Debug(Tag, $" synchronize finished in {stopWatch.ElapsedMilliseconds} ms");
        }
    }

    private (IEnumerable<ShelfSyncItem> ToAdd, ImportRequest Import) PrepareShelvesToSync(ICoreConnection connection)
    {
        // Shelves sharing a synchronization id collapse to the first one, so each id is sent once.
        var localModifiedShelves = LocalModifiedShelves()
            .GroupBy(x => x.SynchronizationId).ToDictionary(x => x.Key, x => x.First());

        var exportRequest = localModifiedShelves.Keys.ToArray();
        var syncItemsResponse = connection.GetSyncList(exportRequest, CustomSyncType.Shelf);

        // Every export id returned by the server must be one of the ids sent; otherwise the
        // dictionary lookup throws KeyNotFoundException.
        var newLocalShelves = syncItemsResponse.ExportItems.Select(exportItem => localModifiedShelves[exportItem])
            .ToList();
        // Import ids are wrapped in ShelfSyncItem only to derive the unique names the import
        // request needs.
        var uniqueNamesOfShelvesToImport = syncItemsResponse.ImportItems
            .Select(importItem => new ShelfSyncItem(importItem).UniqueName).ToList();

        var preparedImportRequest = new ImportRequest();
        preparedImportRequest.AddRange(uniqueNamesOfShelvesToImport, CustomSyncType.Shelf);

        return (newLocalShelves, preparedImportRequest);
    }

    /// <summary>
    /// Lazy: the repository is queried only when the caller enumerates, which PrepareShelvesToSync
    /// does once.
    /// </summary>
    private IEnumerable<ShelfSyncItem> LocalModifiedShelves()
    {
        var shelves = _shelfRepository.GetAllModifiedShelves();
        foreach (var shelf in shelves)
        {
            yield return CreateSyncItem(shelf);
        }
    }

    private void UpdateLocalShelves(IEnumerable<IGrouping<string, long>> shelves)
    {
        var shelvesList = shelves.ToList();
        if (shelvesList.IsEmpty()) return;

        // The changed-count event is published only when the repository reports that it changed
        // something.
        if (_shelfRepository.UpdateLocalShelves(shelvesList))
            SynchronizeEvents.ShelvesExportChangedPublicationCount.Publish();
    }

    private void ImportShelvesFromServer(ICoreConnection conn, ImportRequest import)
    {
        var stopWatch = Stopwatch.StartNew();
        _logService.Debug(Tag, "ImportFromServer started");

        // The watch keeps running past this log, so the final log covers the whole import,
        // including applying updates.
        var response = conn.LoggedImport(import);
        _logService.Debug(Tag, $"importFromServer import response received in {stopWatch.ElapsedMilliseconds} ms");

        if (import.NeedsImport)
            ImportRemoteShelveUpdates(response.Where(x => x.Type == CustomSyncType.Shelf).Cast<ShelfSyncItem>());

        stopWatch.Stop();
        _logService.Debug(Tag, $"importFromServer finished in {stopWatch.ElapsedMilliseconds} ms");
    }

    private void ImportRemoteShelveUpdates(IEnumerable<ShelfSyncItem> items)
    {
        var list = items.ToList();
        if (list.IsEmpty()) return;

        _shelfRepository.ImportRemoteShelveUpdates(list);
        SynchronizeEvents.ShelvesImportedFromBackend.Publish();
    }

    /// <summary>
    /// Shelves are marked up to date before the sync date is stored. Both steps use syncTime, and
    /// readTime goes only to the repository.
    /// </summary>
    private void SetUpToDate(DateTimeOffset syncTime, IEnumerable<string> itemsToRemove, DateTimeOffset readTime)
    {
        _shelfRepository.SetShelvesUpToDate(syncTime, itemsToRemove, readTime);
        _settingsRepository.SyncDates.UpdateShelvesSyncDate(syncTime);
    }
}
