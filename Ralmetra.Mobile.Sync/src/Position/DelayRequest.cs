/*
 * Value key pairing a local id with an owner id; two requests are equal exactly when both ids
 * match.
 */
namespace Ralmetra.Mobile.Sync.Position;

internal readonly struct DelayRequest(Guid localId, Guid ownerId) {
    public override bool Equals(object obj) =>
        obj is DelayRequest other && this == other;

    /// <summary>
    /// XOR is symmetric, so swapping the two Guids gives the same hash, but equality still tells
    /// such requests apart.
    /// </summary>
    public override int GetHashCode() =>
        LocalId.GetHashCode() ^
        OwnerId.GetHashCode();

    public static bool operator ==(DelayRequest x, DelayRequest y) =>
        x.LocalId == y.LocalId &&
        x.OwnerId == y.OwnerId;

    public static bool operator !=(DelayRequest x, DelayRequest y) =>
        !(x == y);


    public override string ToString() =>
        $"{nameof(LocalId)}: {LocalId}, {nameof(OwnerId)}: {OwnerId}";

    public Guid LocalId { get; } = localId;
    public Guid OwnerId { get; } = ownerId;
}
