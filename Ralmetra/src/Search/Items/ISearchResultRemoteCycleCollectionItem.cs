/*
 * A collection result that carries a cycle item from the search API and its remote id.
 */
using Ralmetra.Core.Api3.Search;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultRemoteCycleCollectionItem : ISearchResultCollectionItem
    {
        CycleItem CycleItem { get; }
        long RemoteId { get; }
    }
}
