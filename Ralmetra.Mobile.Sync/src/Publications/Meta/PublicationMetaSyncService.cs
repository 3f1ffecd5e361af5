/*
 * Runs a two-way sync of publication meta and reading positions for all publications, or for a
 * single one. It first asks the server which local items to export and which remote items to
 * import, then uploads the exports and writes the server's meta responses back locally. After that
 * it imports remote changes, and finally marks the exported publications as synchronized, except
 * those the import just changed. Every run, whether it succeeds or fails, ends by publishing the
 * meta-sync-completed event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;
using Realms;

namespace Ralmetra.Mobile.Sync.Publications.Meta;

internal class PublicationMetaSyncService : IPublicationMetaSyncService
{
    private readonly ILogService _logService;
    private readonly IPublicationSyncRepository _publicationRepository;

    /// <summary>
    /// The repository is bound to the realm passed in, so all reads and writes in a sync go through
    /// that one realm.
    /// </summary>
    public PublicationMetaSyncService(Realm realm, IRealmFactory realmFactory, ILogService logService)
    {
        _logService = logService;
        _publicationRepository = realmFactory.GetRealmRepository<IPublicationSyncRepository>(realm);
    }
    
    protected string Tag => GetType().FullName;

    public void SyncMeta(ICoreConnection connection)
    {
        DoSync(connection, Option.None<Guid>());
    }

    public void SyncPublicationMeta(ICoreConnection connection, Guid localId)
    {
        DoSync(connection, localId.Some());
    }
    
    private void DoSync(ICoreConnection connection, Option<Guid> localId)
    {
        var sw = Stopwatch.StartNew();
        _logService.Debug(Tag, "synchronize started");
        try
        {
            var metaSyncInfo = PrepareMetaToSync(connection, localId);

            var notMarkAsUpdated = new List<Guid>();

            if (metaSyncInfo.ExportItems.Any())
            {
                var exportStopwatch = Stopwatch.StartNew();
                // ExportItems is a lazy projection, so ToList fixes the exact list that is sent to
                // the server.
                var exportResult = connection.Export(metaSyncInfo.ExportItems.ToList());
                exportStopwatch.Stop();
                if (exportResult.Length > 0)
                    UpdateLocalBookData(exportResult.Where(x => x.Type == CustomSyncType.MetaResponse).Cast<BookSyncResp>());
            }

            // An import also runs when only exports happened. ImportMetaFromServer then calls the
            // server but skips applying results unless NeedsImport is set.
            if (metaSyncInfo.ImportRequest.NeedsImport || metaSyncInfo.ExportItems.Any())
                notMarkAsUpdated = ImportMetaFromServer(connection, metaSyncInfo.ImportRequest).ToList();

            // Publications changed by the import stay unmarked. For example, local changes {A, B}
            // and an import touching {B} mark only A as synchronized.
            var toMark = metaSyncInfo.LocalModifiedPublications.Except(notMarkAsUpdated);
            SetUpToDate(toMark);
        }
        catch (Exception e)
        {
            _logService.Warning(Tag, "error during meta sync", e);
            // The exception is rethrown after logging. The finally block still logs timing and
            // publishes the completion event.
            throw;
        }
        finally
        {
            sw.Stop();
            _logService.Debug(Tag, $" synchronize finished in {sw.ElapsedMilliseconds} ms");
            SynchronizeEvents.SyncMetaCompleted.Publish();
        }
    }

    private MetaSyncInfo PrepareMetaToSync(ICoreConnection connection, Option<Guid> localId)
    {
        // Local items are keyed by sync id. If two publications share an id, the first one wins.
        var localModifiedPublications =
            _publicationRepository.GetMetaToSync(localId)
                .Select(p => new MetaExportSyncItem(p))
                .GroupBy(p => p.ItemId)
                .ToDictionary(x => x.Key, item => item.First());

        var metaSyncList = connection.GetSyncList(
            localModifiedPublications.Keys.ToArray(),
            CustomSyncType.Meta);

        // Each export id the server returns is resolved back to the local item through the
        // dictionary built from the ids that were sent.
        var metaToExportSyncInfo =
            metaSyncList.ExportItems.Select(exportItem => localModifiedPublications[exportItem].MetaExportItem)
                .ToList();

        var toImportLists = new Dictionary<SyncItemId, ICollection<CustomSyncType>>();

        // Every id the server wants imported starts with Meta. Position is added to the same entry
        // below when it is also needed.
        foreach (var importItem in metaSyncList.ImportItems)
            toImportLists[importItem] = new List<CustomSyncType> { CustomSyncType.Meta };

        var positionSyncList = connection.GetSyncList(
            localModifiedPublications.Keys.ToArray(),
            CustomSyncType.Position);

        var positionToExportSyncInfo =
            positionSyncList.ExportItems.Select(exportItem => localModifiedPublications[exportItem].PositionExportItem)
                .ToList();

        foreach (var importItem in positionSyncList.ImportItems)
        {
            if (toImportLists.ContainsKey(importItem))
            {
                toImportLists[importItem].Add(CustomSyncType.Position);
            }
            else
            {
                toImportLists[importItem] = new List<CustomSyncType> { CustomSyncType.Position };
            }
        }

        var metaImportItems = new List<BookSyncId>();
        var positionImportItems = new List<BookSyncId>();

        if (toImportLists.Any())
        {
            foreach (var syncItemIdentity in toImportLists.Keys)
            {
                var bookMetaSyncToImport = new BookSync(syncItemIdentity);
                // Remote items with no matching local publication are dropped from the import
                // request.
                if (!_publicationRepository.GetPublicationByRemoteId(bookMetaSyncToImport.Id).HasValue) continue;

                var importItem = new BookSyncId
                {
                    Id = bookMetaSyncToImport.Id,
                    Version = bookMetaSyncToImport.Version
                };
                // One BookSyncId is added to the meta list, the position list, or both, depending
                // on the types gathered for that id.
                toImportLists[syncItemIdentity].ForEach(syncType =>
                {
                    switch (syncType)
                    {
                        case CustomSyncType.Meta:
                            metaImportItems.Add(importItem);
                            break;
                        case CustomSyncType.Position:
                            positionImportItems.Add(importItem);
                            break;
                    }
                });
            }
        }

        var importRequest = new ImportRequest();
        importRequest.AddRange(metaImportItems, CustomSyncType.Meta);
        importRequest.AddRange(positionImportItems, CustomSyncType.Position);

        return new MetaSyncInfo(importRequest, metaToExportSyncInfo, positionToExportSyncInfo);
    }

    private void UpdateLocalBookData(IEnumerable<BookSyncResp> booksMeta)
    {
        var books = booksMeta.ToList();
        if (books.IsEmpty()) return;
        _publicationRepository.UpdateLocalMeta(books);
    }

    private IEnumerable<Guid> ImportMetaFromServer(ICoreConnection conn, ImportRequest import)
    {
        var sw = Stopwatch.StartNew();
        _logService.Debug(Tag, "ImportFromServer started");
        // The import call is made even when the request is empty. Its result is only used when
        // NeedsImport is true.
        var importResult = conn.LoggedImport(import);
        _logService.Debug(Tag, $"importFromServer import response received in {sw.ElapsedMilliseconds} ms");

        var result = new List<Guid>();
        if (import.NeedsImport)
            result = ImportRemoteMetaUpdates(
                importResult
                    .GroupBy(x => x.SynchronizationId, x => x)).ToList();

        sw.Stop();
        _logService.Debug(Tag, $"importFromServer finished in {sw.ElapsedMilliseconds} ms");

        return result;
    }

    private IEnumerable<Guid> ImportRemoteMetaUpdates(IEnumerable<IGrouping<SyncItemId, AbstractSyncItem>> updates)
    {
        var updatesList = updates.ToList();
        // The repository is skipped when there are no updates, and no publications are reported as
        // changed.
        if (updatesList.IsEmpty()) return Enumerable.Empty<Guid>();

        return _publicationRepository.ImportRemoteMetaUpdates(updatesList);
    }

    private void SetUpToDate(IEnumerable<Guid> notMarkAsUpdated)
    {
        var list = notMarkAsUpdated.ToList();
        if (list.IsEmpty()) return;
        // An empty list returns early, so the repository is not called when there is nothing to
        // mark.
        _publicationRepository.SetAccessCountSynchronized(list);
    }
}
