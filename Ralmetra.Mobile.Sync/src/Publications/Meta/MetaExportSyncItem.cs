using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Meta;

/// <summary>
///     Provides export sync items for meta data of a publication.
/// </summary>
public class MetaExportSyncItem : IExportSyncItemProvider
{
    private const int HashFactor = 397;
    
    private readonly BookSync _metaSyncInfo;
    private readonly SimpleBookSync _positionSyncInfo;

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaExportSyncItem"/> class.
    /// </summary>
    /// <param name="publication">The publication for which to create sync items.</param>

    public MetaExportSyncItem(IPublication publication)
    {
        LocalId = publication.LocalId;
        RemoteId = publication.RemoteId;
        LastAccessPosition = publication.LastAccessPosition;

        _metaSyncInfo = publication.CreateMetaSyncItem();
        // The metadata item must be built first, because the position item takes its modification
        // timestamp and both uploads must carry the same time.
        _positionSyncInfo = publication.CreatePositionSyncItem(_metaSyncInfo.ModificationTimestamp);
    }

    /// <inheritdoc />
    public long RemoteId { get; }
    /// <inheritdoc />
    public Guid LocalId { get; }
    /// <inheritdoc />
    public Option<long> LastAccessPosition { get; }
    /// <inheritdoc />
    public SyncItemId ItemId => _metaSyncInfo.SynchronizationId;

    /// <summary>
    ///     Gets the export sync item for metadata.
    /// </summary>
    /// <returns>An <see cref="ExportSyncItem"/> representing the metadata export.</returns>
    public ExportSyncItem MetaExportItem => new(LocalId, CustomSyncType.PublicationMetadata, _metaSyncInfo);
    /// <summary>
    ///     Gets the export sync item for position data.
    /// </summary>
    /// <returns>An <see cref="ExportSyncItem"/> representing the position export.</returns>
    public ExportSyncItem PositionExportItem => new(LocalId, CustomSyncType.PublicationPosition, _positionSyncInfo);
    
    /// <inheritdoc />
    public IEnumerable<ExportSyncItem> ProvideSyncItems()
    {
        // Each property builds a new item on every access. Metadata is yielded before position.
        yield return MetaExportItem;
        yield return PositionExportItem;
    }

    /// <inheritdoc />
    protected bool Equals(MetaExportSyncItem other)
    {
        // LastAccessPosition and the built sync data play no part in equality.
        if (RemoteId != other.RemoteId)
        {
            return false;
        }

        return LocalId.Equals(other.LocalId);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // The exact type match keeps a derived instance from equaling a base one, so equality
        // stays symmetric.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((MetaExportSyncItem)obj);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        unchecked
        {
            // Equal entries share RemoteId and LocalId, so they hash alike. Unchecked lets the
            // multiply wrap instead of throwing in a checked build. RemoteId 1 gives 397 XOR the
            // Guid's hash.
            return (RemoteId.GetHashCode() * HashFactor) ^ LocalId.GetHashCode();
        }
    }

    /// <summary>
    /// Compares two <see cref="MetaExportSyncItem"/> objects for equality.
    /// </summary>
    /// <param name="x">First item.</param>
    /// <param name="y">Second item.</param>
    /// <returns>True if the items are equal; otherwise, false.</returns>
    public static bool operator ==(MetaExportSyncItem? x, MetaExportSyncItem? y)
    {
        // The static object.Equals returns true for two nulls and false when only one is null.
        // Otherwise it calls the override.
        return Equals(x, y);
    }

    /// <summary>
    /// Compares two <see cref="MetaExportSyncItem"/> objects for inequality.
    /// </summary>
    /// <param name="x">First item.</param>
    /// <param name="y">Second item.</param>
    /// <returns>True if the items are not equal; otherwise, false.</returns>
    public static bool operator !=(MetaExportSyncItem? x, MetaExportSyncItem? y)
    {
        return !(x == y);
    }
    
    /// <inheritdoc />
    public override string ToString()
    {
        return $"{nameof(RemoteId)}: {RemoteId}, {nameof(LocalId)}: {LocalId}";
    }
}
