/*
 * Adds a count and an API item type to the see-more entry.
 */
using Ralmetra.Core.Api3.Common;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultSeeMoreRemoteItem : ISearchResultSeeMoreItem
    {
        int Count { get; }
        ItemType ItemType { get; }
    }
}
