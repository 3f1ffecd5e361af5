/*
 * Declares the search result bar: the optional current results, commands to step to the previous
 * or next hit, and a stream of the result to navigate to.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Epub;
using Ralmetra.Mobile.Db.Settings.Models;
using Optional;

namespace Ralmetra.Viewer.Search
{
    public interface IViewerSearchResultsViewModel : INotifyPropertyChanged
    {
        Option<SearchResults> SearchResults { get; }
        IObservable<EpubTextSearchResult> RequestNavigationToSearchResultStream { get; }
        ICommand JumpToPrevSearchResultCommand { get; }
        ICommand JumpToNextSearchResultCommand { get; }
        IReaderSettings Settings { get; }
    }
}
