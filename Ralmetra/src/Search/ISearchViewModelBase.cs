/*
 * Generic base for search view models. TItems must be a sequence of TItem, TItem must be a search
 * item, and the search text is settable.
 */
using System.Collections.Generic;
using Ralmetra.Search.Items;

namespace Ralmetra.Search
{
    public interface
        ISearchViewModelBase<TItems, TItem> : IDisposable where TItems : IEnumerable<TItem>
            where TItem : ISearchItem
    {
        TItems Items { get; }
        string SearchText { get; set; }
    }
}
