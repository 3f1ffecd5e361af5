using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Reviews;

/// <summary>
/// Interface of factory class for create client for sending reviews
/// </summary>
public interface IReviewClientFactory
{
    /// <summary>
    /// Creates client for sending reviews
    /// </summary>
    /// <returns>Web client</returns>
    Option<Core.Api3.Reviews.Interfaces.IReviewApi> CreateReviewClient();
}
