/*
 * Represents a request to synchronize everything, identified only by a Guid. Instances come from
 * the two SyncAll factories, and equality, hashing and the == and != operators all compare just
 * that RequestId.
 */
using System;

namespace Ralmetra.Kindle.Domain
{
    public class KindleSyncRequest
    {
        public static KindleSyncRequest SyncAll()
        {
            // Each call draws a fresh Guid, so two parameterless SyncAll requests never compare
            // equal.
            return new KindleSyncRequest(Guid.NewGuid());
        }

        public static KindleSyncRequest SyncAll(Guid requestId)
        {
            return new KindleSyncRequest(requestId);
        }

        private KindleSyncRequest(Guid requestId)
        {
            RequestId = requestId;
        }

        public Guid RequestId { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var requestObj = obj as KindleSyncRequest;

            return requestObj != null && Equals(requestObj);
        }

        private bool Equals(KindleSyncRequest otherSyncRequest)
        {
            return RequestId.Equals(otherSyncRequest.RequestId);
        }

        public override int GetHashCode()
        {
            return RequestId.GetHashCode();
        }

        public static bool operator ==(KindleSyncRequest x, KindleSyncRequest y)
        {
            // Resolves to the static object.Equals, which returns true for two nulls, false when
            // only one side is null, and otherwise calls the override above.
            return Equals(x, y);
        }

        public static bool operator !=(KindleSyncRequest x, KindleSyncRequest y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{nameof(RequestId)}: {RequestId}";
        }
    }
}
