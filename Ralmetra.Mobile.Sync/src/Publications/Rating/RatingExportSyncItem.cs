/*
 * Captures a publication's local and remote ids together with its rating sync payload. The payload
 * is built once, in the constructor.
 */
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Mobile.Sync.Publications.Meta;

namespace Ralmetra.Mobile.Sync.Publications.Rating;

public class RatingExportSyncItem
{
    public RatingExportSyncItem(IPublication publication)
    {
        LocalId = publication.LocalId;
        RemoteId = publication.RemoteId;
        _ratingSyncInfo = publication.CreateRatingSyncItem();
    }

    public long RemoteId { get; }
    public Guid LocalId { get; }

    public SyncItemId ItemId => _ratingSyncInfo.SynchronizationId;

    /// <summary>
    /// Each read creates a new ExportSyncItem that wraps the same rating payload, tagged with the
    /// Rating type.
    /// </summary>
    public ExportSyncItem RatingExportItem =>
        new(LocalId, Core.Comm.Data.Enums.CustomSyncType.Rating, _ratingSyncInfo);

    private readonly SimpleBookSync _ratingSyncInfo;
}
