/*
 * Describes one transfer: remote publication ids to download and ids to delete, tagged with a
 * RequestId. The DownloadAndDelete factories either take the id or generate a new one, and the
 * private constructor then validates and copies both sequences. Equality, hashing and the
 * operators look only at RequestId, while ToString lists both id sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Kindle.Domain
{
    public class KindleTransferRequest
    {
        public static KindleTransferRequest DownloadAndDelete(Guid requestId, IEnumerable<long> publicationToDownloadIds, IEnumerable<long> publicationToDeleteIds)
        {
            return new KindleTransferRequest(requestId, publicationToDownloadIds, publicationToDeleteIds);
        }

        public static KindleTransferRequest DownloadAndDelete(IEnumerable<long> publicationToDownloadIds, IEnumerable<long> publicationToDeleteIds)
        {
            return new KindleTransferRequest(Guid.NewGuid(), publicationToDownloadIds, publicationToDeleteIds);
        }

        private KindleTransferRequest(Guid requestId, IEnumerable<long> publicationToDownloadIds, IEnumerable<long> publicationToDeleteIds)
        {
            // Both sequences are checked before any property is set, so a null argument throws
            // ArgumentNullException; empty sequences are accepted and give empty collections.
            if (publicationToDownloadIds == null)
            {
                throw new ArgumentNullException(nameof(publicationToDownloadIds));
            }

            if (publicationToDeleteIds == null)
            {
                throw new ArgumentNullException(nameof(publicationToDeleteIds));
            }

            RequestId = requestId;
            // ToList enumerates each sequence once and stores a separate list, so later changes to
            // the caller's source do not show here; duplicate ids are kept as given.
            PublicationToDeleteRemoteIds = publicationToDeleteIds.ToList();
            PublicationToDownloadRemoteIds = publicationToDownloadIds.ToList();
        }

        public Guid RequestId { get; }

        public IReadOnlyCollection<long> PublicationToDeleteRemoteIds { get; }

        public IReadOnlyCollection<long> PublicationToDownloadRemoteIds { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var requestObj = obj as KindleTransferRequest;

            return requestObj != null && Equals(requestObj);
        }

        private bool Equals(KindleTransferRequest otherSyncRequest)
        {
            // The id lists are ignored, so two requests with the same RequestId but different
            // publications compare equal.
            return RequestId.Equals(otherSyncRequest.RequestId);
        }

        public override int GetHashCode()
        {
            return RequestId.GetHashCode();
        }

        public static bool operator ==(KindleTransferRequest x, KindleTransferRequest y)
        {
            return Equals(x, y);
        }

        public static bool operator !=(KindleTransferRequest x, KindleTransferRequest y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            // For delete ids 5 and 7 and no download ids, this ends in
            // PublicationToDeleteRemoteIds: [5,7]; PublicationToDownloadRemoteIds: [].
            return $"{nameof(RequestId)}: {RequestId}; {nameof(PublicationToDeleteRemoteIds)}: [{string.Join(",", PublicationToDeleteRemoteIds)}]; {nameof(PublicationToDownloadRemoteIds)}: [{string.Join(",", PublicationToDownloadRemoteIds)}]";
        }
    }

}
