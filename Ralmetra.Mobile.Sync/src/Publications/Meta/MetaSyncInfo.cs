/*
 * Bundles the result of preparing a publication meta sync: the server import request and the meta
 * and position items to upload, each tagged with the local publication it came from. The
 * projections are recomputed lazily on every read and always walk the meta list before the
 * position list.
 */
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;

namespace Ralmetra.Mobile.Sync.Publications.Meta;

public class ExportSyncItem
{
    public ExportSyncItem(Guid localId, CustomSyncType syncType, AbstractBookSyncItem syncData)
    {
        LocalId = localId;
        SyncType = syncType;
        SyncData = syncData ?? throw new ArgumentNullException(nameof(syncData));
    }

    public Guid LocalId { get; }
    public CustomSyncType SyncType { get; }
    public AbstractBookSyncItem SyncData { get; }
}

public class MetaSyncInfo
{
    private readonly IEnumerable<ExportSyncItem> _metaToExport;
    private readonly IEnumerable<ExportSyncItem> _positionToExport;

    public MetaSyncInfo(
        ImportRequest importRequest,
        IEnumerable<ExportSyncItem> metaToExport,
        IEnumerable<ExportSyncItem> positionToExport)
    {
        ImportRequest = importRequest;
        _metaToExport = metaToExport;
        _positionToExport = positionToExport;
    }

    public ImportRequest ImportRequest { get; }
    public IEnumerable<AbstractSyncItem> ExportItems => _metaToExport.Concat(_positionToExport).Select(x => x.SyncData);
    /// <summary>
    /// Distinct collapses a publication that appears in both lists. For example, publication A with
    /// changed meta and changed position yields A once, so it is marked up to date only once.
    /// </summary>
    public IEnumerable<Guid> LocalModifiedPublications => _metaToExport.Concat(_positionToExport).Select(x => x.LocalId).Distinct();
}
