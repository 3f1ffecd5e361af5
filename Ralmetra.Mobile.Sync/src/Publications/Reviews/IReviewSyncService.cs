using System;
using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Reviews
{
    /// <summary>
    /// Results of both calls are published asynchronously as ReviewActionResult events and matched
    /// by the returned Guid.
    /// </summary>
    public interface IReviewSyncService
    {
        /// <summary>
        /// Fetch a review for specified publication
        /// </summary>
        /// <param name="remoteId">Remote Id of the publication</param>
        /// <returns>Generated Guid used to match event</returns>
        Guid FetchReviewForPublication(long remoteId);

        /// <summary>
        /// Store a review for specified publication
        /// </summary>
        /// <param name="remoteId">Remote Id of the publication</param>
        /// <param name="reviewText">Text of the review</param>
        /// <param name="reviewId">Option ID of the review</param>
        /// <returns>Generated Guid used to match event</returns>
        Guid StoreReview(long remoteId, string reviewText, Option<Guid> reviewId);
    }
}
