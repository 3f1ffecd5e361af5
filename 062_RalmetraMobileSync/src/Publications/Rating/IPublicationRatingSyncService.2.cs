using Ralmetra.Core.Comm.Client;

namespace Ralmetra.Mobile.Sync.Publications.Rating;

public interface IPublicationRatingSyncService
{
    /// <summary>
    /// Runs on a connection supplied by the caller.
    /// </summary>
    void SyncRating(ICoreConnection connection);
}
