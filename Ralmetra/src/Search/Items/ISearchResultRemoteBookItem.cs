/*
 * A book result that carries the API book item and its remote id.
 */
using Ralmetra.Core.Api3.Common;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultRemoteBookItem : ISearchResultBookItem
    {
        BookItem BookItem { get; }
        long RemoteId { get; }
    }
}
