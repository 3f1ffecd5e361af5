using System;
using Ralmetra.Core.Api3.Reviews.Results;
using Ralmetra.Core.Api3.Reviews.Requests;

namespace Ralmetra.Core.Api3.Reviews.Interfaces
{
    /// <summary>
    /// Failures come back through the result's Status and ErrorMessage.
    /// </summary>
    public interface IReviewApi
    {
        /// <summary>
        /// Returns review for book with bookId identifier if exist.
        /// If user is not vendored result.Review will be null.
        /// </summary>
        GetReviewResult GetReview(long bookId);

        /// <summary>
        /// Deletes review data with selected ID.
        /// </summary>
        BaseReviewResult DeleteReview(Guid id);

        /// <summary>
        /// Update or create book review.
        /// For creating new review pass review.Id = null.
        /// </summary>
        CreateOrUpdateReviewResult CreateOrUpdateReview(CreateOrUpdateReviewRequest request);
    }
}
