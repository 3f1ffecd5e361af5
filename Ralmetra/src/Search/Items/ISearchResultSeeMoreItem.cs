/*
 * A see-more entry with a header, search text and a UI id. ISearchService and the details screen
 * accept it to continue a search.
 */
using System.ComponentModel;
using Ralmetra.Controls.Effects;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultSeeMoreItem : ISearchItem, INotifyPropertyChanged
    {
        string Header { get; }
        string SearchText { get; }
        UiId Id { get; }
    }
}
