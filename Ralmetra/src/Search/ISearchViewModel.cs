/*
 * Declares the main search screen over plain item sequences, with flags for valid search text, no
 * results and searching in progress. NavigateToSearchDetailsRequestStream emits the see-more item
 * to open, and the shared commands come from ISearchViewModelCommands.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Search.Items;

namespace Ralmetra.Search
{
    public interface ISearchViewModel :
        ISearchViewModelBase<IEnumerable<ISearchItem>, ISearchItem>, IDisposable, ISearchViewModelCommands
    {
        bool HasValidSearchText { get; }
        ICommand DeleteSearchItemTappedCommand { get; }
        IObservable<ISearchResultSeeMoreItem> NavigateToSearchDetailsRequestStream { get; }

        bool NoSearchResult { get; }

        string NoSearchResultText { get; }

        bool IsSearching { get; }
    }
}
