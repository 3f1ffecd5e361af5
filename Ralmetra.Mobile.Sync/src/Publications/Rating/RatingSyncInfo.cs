/*
 * Holds the import request and the rating items to upload for a rating sync. It exposes lazy
 * projections of payloads and local ids.
 */
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Sync.Publications.Meta;

namespace Ralmetra.Mobile.Sync.Publications.Rating;

public class RatingSyncInfo
{
    private readonly IEnumerable<ExportSyncItem> _ratingsToExport;

    public RatingSyncInfo(ImportRequest importRequest, IEnumerable<ExportSyncItem> ratingsToExport)
    {
        ImportRequest = importRequest;
        _ratingsToExport = ratingsToExport;
    }

    public ImportRequest ImportRequest { get; }

    public IEnumerable<AbstractSyncItem> ExportItem => _ratingsToExport.Select(x => x.SyncData);
    /// <summary>
    /// No Distinct is applied, so a publication listed twice in the exports appears twice here.
    /// </summary>
    public IEnumerable<Guid> LocalModifiedPublicationsId => _ratingsToExport.Select(x => x.LocalId);
}
