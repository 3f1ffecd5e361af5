/*
 * Represents an immutable sync request with a SyncType, a RequestId and an optional LocalId, built
 * only through static factories since both constructors are private. Only the text-fragments
 * factory sets LocalId. Equality, hashing and the == and != operators all compare the same three
 * fields, so two requests count as the same when their kind, local id and request id match.
 */
using System;
using Optional;

namespace Ralmetra.Mobile.Domain
{
    public class SyncRequest
    {
        public static SyncRequest SyncAllRequest()
        {
            // Draws a fresh Guid for the id, unlike the overload that takes one from the caller.
            return new SyncRequest(SyncType.All, Guid.NewGuid());
        }

        public static SyncRequest SyncAllRequest(Guid requestId)
        {
            return new SyncRequest(SyncType.All, requestId);
        }

        public static SyncRequest SyncShelvesAndTrashRequest(Guid requestId)
        {
            return new SyncRequest(SyncType.ShelvesAndTrash, requestId);
        }

        public static SyncRequest SyncRatingsRequest(Guid requestId)
        {
            return new SyncRequest(SyncType.Ratings, requestId);
        }

        public static SyncRequest SyncMetaRequest(Guid requestId)
        {
            return new SyncRequest(SyncType.PublicationsMeta, requestId);
        }

        public static SyncRequest SyncTextFragmentsRequest(Guid localId, Guid requestId)
        {
            return new SyncRequest(localId, SyncType.TextFragments, requestId);
        }

        private SyncRequest(SyncType syncType, Guid requestId)
        {
            SyncType = syncType;
            // LocalId stays None for every kind except text fragments.
            LocalId = Option.None<Guid>();
            RequestId = requestId;
        }

        private SyncRequest(Guid localId, SyncType syncType, Guid requestId)
        {
            LocalId = localId.Some();
            SyncType = syncType;
            RequestId = requestId;
        }

        public Option<Guid> LocalId { get; }
        public SyncType SyncType { get; }
        public Guid RequestId { get; }

        private bool Equals(SyncRequest otherSyncRequest)
        {
            return LocalId.Equals(otherSyncRequest.LocalId) &&
                   SyncType == otherSyncRequest.SyncType &&
                   RequestId.Equals(otherSyncRequest.RequestId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) 
                return false;

            var otherSyncRequest = obj as SyncRequest;
            // The as cast yields null for objects of another type, which then compare unequal.
            return !ReferenceEquals(otherSyncRequest, null) && Equals(otherSyncRequest);
        }

        private const int HashFactor = 397;

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the products wrap on overflow instead of throwing. It hashes the
                // same fields Equals compares, so equal requests get equal hashes.
                return (LocalId.GetHashCode() * HashFactor ^ (int)SyncType) * HashFactor ^ RequestId.GetHashCode();
            }
        }

        public static bool operator ==(SyncRequest x, SyncRequest y)
        {
            // This resolves to the static object.Equals, which treats two nulls as equal and one
            // null as unequal before calling the override. Writing x == y here would call this
            // operator again without end.
            return Equals(x, y);
        }

        public static bool operator !=(SyncRequest x, SyncRequest y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{nameof(SyncType)}: {SyncType}, {nameof(LocalId)}: {LocalId}, {nameof(RequestId)}: {RequestId}";
        }
    }
}
