/*
 * Takes a snapshot of a publication's ids, version and last access position when constructed.
 * Equality and hashing use only RemoteId, LocalId and Version.
 */
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Mobile.Sync.Position;

public class PositionImportSyncItem
{
    public long RemoteId { get; }
    public Guid LocalId { get; }
    public long Version { get; }
    public Option<long> LastAccessPosition { get; }

    public PositionImportSyncItem(IPublication publication)
    {
        LocalId = publication.LocalId;
        RemoteId = publication.RemoteId;
        LastAccessPosition = publication.LastAccessPosition;
        Version = publication.Version;
    }

    public override string ToString() =>
        $"{nameof(RemoteId)}: {RemoteId}, {nameof(LocalId)}: {LocalId}, {nameof(Version)}: {Version}, {nameof(LastAccessPosition)}: {LastAccessPosition}";

    /// <summary>
    /// LastAccessPosition is left out, so two snapshots differing only in position compare equal.
    /// </summary>
    protected bool Equals(PositionImportSyncItem other) =>
        RemoteId == other.RemoteId &&
        LocalId.Equals(other.LocalId) &&
        Version == other.Version;

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Requires an exact runtime type match, so a derived-class instance never equals a base
        // instance with the same fields.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((PositionImportSyncItem)obj);
    }

    /// <summary>
    /// Multiplies the running hash by 397 before XORing in each next field, so field order matters;
    /// it uses the same three fields as Equals.
    /// </summary>
    public override int GetHashCode() =>
        (RemoteId.GetHashCode() * HashFactor ^
         LocalId.GetHashCode()) * HashFactor ^
        Version.GetHashCode();

    private const int HashFactor = 397;

    /// <summary>
    /// Goes through the static object.Equals, which treats two nulls as equal and one null as
    /// unequal before calling the override.
    /// </summary>
    public static bool operator ==(PositionImportSyncItem? x, PositionImportSyncItem? y) =>
        Equals(x, y);

    public static bool operator !=(PositionImportSyncItem? x, PositionImportSyncItem? y) =>
        !(x == y);

}
