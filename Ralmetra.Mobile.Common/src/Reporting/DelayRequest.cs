using System;

namespace Ralmetra.Mobile.Common.Reporting
{
    /// <summary>
    /// Key of a delayed position send: the book version and the screen that asked for it. Two
    /// requests are equal when both match.
    /// </summary>
    internal struct DelayRequest : IEquatable<DelayRequest>
    {
        public DelayRequest(long versionInfoId, Guid ownerId)
        {
            VersionInfoId = versionInfoId;
            OwnerId = ownerId;
        }

        public long VersionInfoId { get; }

        public Guid OwnerId { get; }

        public bool Equals(DelayRequest other) => VersionInfoId == other.VersionInfoId && OwnerId == other.OwnerId;

        public override bool Equals(object obj) => obj is DelayRequest other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(VersionInfoId, OwnerId);

        public override string ToString() => $"VersionInfoId: {VersionInfoId}, OwnerId: {OwnerId}";
    }
}
