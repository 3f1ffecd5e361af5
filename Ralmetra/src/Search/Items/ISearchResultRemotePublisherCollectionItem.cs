/*
 * A collection result that carries a publisher item from the search API and its remote id.
 */
using Ralmetra.Core.Api3.Search;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultRemotePublisherCollectionItem : ISearchResultCollectionItem
    {
        PublisherItem PublisherItem { get; }
        long RemoteId { get; }
    }
}
