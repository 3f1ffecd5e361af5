/*
 * A text search item backed by an IRecentSearchPhrase.
 */
using Ralmetra.Mobile.Db.Search.Models;

namespace Ralmetra.Search.Items
{
    public interface IRecentlySearchedItem : ISearchTextItem
    {
        IRecentSearchPhrase RecentSearchPhrase { get; }
    }
}
