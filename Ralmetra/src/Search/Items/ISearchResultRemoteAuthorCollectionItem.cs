/*
 * A collection result that carries an author item from the search API and its remote id.
 */
using Ralmetra.Core.Api3.Search;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultRemoteAuthorCollectionItem : ISearchResultCollectionItem
    {
        AuthorItem AuthorItem { get; }
        long RemoteId { get; }
    }
}
