/*
 * Declares a rating sync step that runs against a core connection and returns nothing.
 */
using Ralmetra.Core.Comm.Client;
using Ralmetra.Mobile.Sync.Publications.Meta;

namespace Ralmetra.Mobile.Sync.Publications.Rating
{
    public interface IPublicationRatingSyncService
    {
        void SyncRating(ICoreConnection connection);
    }
}
