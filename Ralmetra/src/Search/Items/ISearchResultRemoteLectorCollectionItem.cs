/*
 * A collection result that carries a lector item from the search API and its remote id.
 */
using Ralmetra.Core.Api3.Search;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultRemoteLectorCollectionItem : ISearchResultCollectionItem
    {
        LectorItem LectorItem { get; }
        long RemoteId { get; }
    }
}
