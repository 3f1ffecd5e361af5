using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models.Reviews;
using Optional;
using System;

namespace Ralmetra.Mobile.Sync.Publications.Reviews;

public interface IReviewSyncService
{
    Guid FetchReviewForPublication(long remote);

    /// <summary>
    /// An existing review id is optional; the method returns a Guid.
    /// </summary>
    Guid StoreReview(long remoteId, string reviewText, Option<Guid> reviewId);
}
