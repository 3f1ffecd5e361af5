/*
 * Lets callers request a sync of everything, or of shelves and trash, ratings, publication
 * metadata, or one publication's text fragments, optionally after a delay.
 */
using System;

namespace Ralmetra.Mobile.Domain
{
    public interface ISyncRequestController
    {
        Guid RequestSyncAll();
        void RequestSyncAll(Guid requestId);
        void RequestSyncShelvesAndTrash();
        void RequestSyncRating();
        void RequestSyncPublicationMeta();
        void RequestSyncPublicationTextFragments(Guid localId);
        void RequestSyncPublicationTextFragments(Guid localId, TimeSpan delay);
    }
}
