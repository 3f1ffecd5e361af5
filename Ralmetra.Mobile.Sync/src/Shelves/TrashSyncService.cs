/*
 * Exchanges trash state with the server. Publications whose trash state changed since the last
 * trash sync are split into trashed and restored remote ids and sent together. The server's
 * trashed and restored ids are then applied locally through the trash workflow. The trash sync
 * date is advanced only when all of this succeeds; failures are logged and rethrown.
 */
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain.Publications;
using Optional.Collections;
using Optional.Linq;
using Realms;

namespace Ralmetra.Mobile.Sync.Shelves;

internal class TrashSyncService : ITrashSyncService
{
    private readonly ILogService _logService;
    private readonly ITrashWorkflow _trashWorkflow;
    private readonly IPublicationRepository _publicationRepository;
    private readonly ISettingsRepository _settingsRepository;

    protected string Tag => GetType().FullName;

    public TrashSyncService(Realm realm, ILogService logService,
        ITrashWorkflow trashWorkflow, IRealmFactory realmFactory)
    {
        _logService = logService;
        _trashWorkflow = trashWorkflow;
        _publicationRepository = realmFactory.GetRealmRepository<IPublicationRepository>(realm);
        _settingsRepository = realmFactory.GetRealmRepository<ISettingsRepository>(realm);
    }

    public void SyncTrash(ICoreConnection connection)
    {
        _logService.Debug(Tag, $"SyncTrash started");
        var lastTrashSync = _settingsRepository.SyncDates.LastTrashSync;
        _logService.Debug(Tag, $"SyncTrash LastTrashSync={lastTrashSync}");
        // Grouping on IsTrashed yields at most two groups. For example, ids 3 and 9 trashed and id
        // 4 restored give trashed [3, 9] and restored [4].
        var changedPublications = _publicationRepository.GetTrashChangedSince(lastTrashSync)
            .GroupBy(x => x.IsTrashed, x => x.RemoteId).ToList();
        // A missing group becomes an empty array, so both lists are non-null even when nothing
        // changed.
        var trashedToSync = changedPublications
            .FirstOrNone(x => x.Key)
            .Select(x => x.ToArray())
            .ValueOr(Array.Empty<long>);
        var restoredToSync = changedPublications
            .FirstOrNone(x => !x.Key)
            .Select(x => x.ToArray())
            .ValueOr(Array.Empty<long>);
        var trashedToSyncString = string.Join(", ", trashedToSync);
        var restoredToSyncString = string.Join(",", restoredToSync);

        _logService.Debug(Tag, $"SyncTrash trashed[{trashedToSync.Length}]=[{trashedToSyncString}] restored[{restoredToSync.Length}]=[{restoredToSyncString}]");

        try
        {
            var trashResponse = connection.SynchronizeTrash(trashedToSync, restoredToSync);
            this.LogDebug($"{nameof(SyncTrash)} From server {trashResponse.TrashedItemIds.Length} trashed and {trashResponse.RestoredItemIds.Length} restored");
            // The server's lists are applied only after the local changes were sent; both workflow
            // calls receive their flags as false.
            _trashWorkflow.MoveToTrash(trashResponse.TrashedItemIds.ToList(), false, false);
            _trashWorkflow.RestoreFromTrash(trashResponse.RestoredItemIds.ToList(), false);

            // Skipped on any exception above, so the next run queries again from the previous
            // LastTrashSync and resends the same changes.
            _settingsRepository.SyncDates.UpdateTrashSyncDate(DateTimeOffset.Now);
        }
        catch (Exception e)
        {
            _logService.Warning(Tag, $"SyncTrash trash sync failed", e);
            throw;
        }
    }
}
