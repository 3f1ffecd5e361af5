/*
 * Runs remote searches and paged load-more requests from an integer offset. Each returns either
 * search items or a remote error item, and load-more can be cancelled.
 */
using Ralmetra.Search.Items;
using Optional;

namespace Ralmetra.Search;

public interface ISearchService
{
    Task<Option<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>> SearchRemote(string searchText);
    Task<Option<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>> LoadMoreRemote(Option<ISearchResultSeeMoreItem> item, string searchText, int offset);

    Task CancelLoadMoreRemote();
}
