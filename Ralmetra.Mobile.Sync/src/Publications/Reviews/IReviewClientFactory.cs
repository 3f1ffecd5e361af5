/*
 * Declares a factory returning a review API client, or None when none can be built.
 */
using Ralmetra.Core.Api3.Reviews.Interfaces;
using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Reviews
{
    public interface IReviewClientFactory
    {
        Option<IReviewApi> CreateReviewClient();
    }
}
