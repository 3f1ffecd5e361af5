/*
 * Pulls trash state from the server and applies it locally. SyncTrash passes empty arrays for both
 * id lists and moves the returned trashed ids to trash. It then restores the returned restored ids
 * through the trash workflow and records the current time as the trash sync date.
 */
using System;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Domain.Publications;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Shelves;

public class KindleTrashSyncService : IKindleTrashSyncService
{
    private readonly IKindleTrashWorkflow _kindleTrashWorkflow;
    private readonly IKindleRealmFactory _kindleRealmFactory;

    public KindleTrashSyncService(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));
        _kindleTrashWorkflow = container.Resolve<IKindleTrashWorkflow>();
        _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
    }

    public void SyncTrash(ICoreConnection connection)
    {
        if (connection == null) throw new ArgumentNullException(nameof(connection));

        this.LogDebug($"{nameof(SyncTrash)} started");
        try
        {
            var trashSync = connection.SynchronizeTrash(Array.Empty<long>(), Array.Empty<long>());

            _kindleTrashWorkflow.MoveToTrash(trashSync.TrashedItemIds);
            _kindleTrashWorkflow.RestoreFromTrash(trashSync.RestoredItemIds);

            // The sync date is written only after both workflow calls return. If any step throws,
            // the date stays unchanged and the exception still reaches the caller once the
            // finished message is logged.
            _kindleRealmFactory.UseRepository<IKindleSettingsRepository>(repository =>
                repository.SyncDates.UpdateTrashSyncDate(DateTimeOffset.Now));
        }
        finally
        {
            this.LogDebug($"{nameof(SyncTrash)} finished");
        }
    }
}
