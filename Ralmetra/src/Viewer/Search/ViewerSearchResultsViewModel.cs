using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Epub;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Viewer.Search
{
    /// <summary>
    /// The bar under the reader while it shows a search result: the phrase found and which result
    /// of how many it is; previous and next ask for the reader to go to that result; a swipe closes
    /// the bar.
    /// </summary>
    public class ViewerSearchResultsViewModel : BindableBase, IViewerSearchResultsViewModel
    {
        private readonly Subject<EpubTextSearchResult> _navigationRequests = new Subject<EpubTextSearchResult>();
        private readonly SearchResults _results;

        public ViewerSearchResultsViewModel(SearchResults results, IReaderSettings settings, Action close)
        {
            _results = results ?? throw new ArgumentNullException(nameof(results));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            if (close == null) throw new ArgumentNullException(nameof(close));

            JumpToPrevSearchResultCommand = new DelegateCommand(() => Move(_results.NavigateToPrevResult), () => _results.HasPrevResult);
            JumpToNextSearchResultCommand = new DelegateCommand(() => Move(_results.NavigateToNextResult), () => _results.HasNextResult);
            NavigateCommand = new DelegateCommand(close);
        }

        public Option<SearchResults> SearchResults => _results.Some();

        public IReaderSettings Settings { get; }

        public IObservable<EpubTextSearchResult> RequestNavigationToSearchResultStream => _navigationRequests.AsObservable();

        public ICommand JumpToPrevSearchResultCommand { get; }

        public ICommand JumpToNextSearchResultCommand { get; }

        public ICommand NavigateCommand { get; }

        public string FoundPhrase => _results.NavigationTarget?.FoundPhrase ?? string.Empty;

        public string PositionText => $"{_results.CurrentTargetIndex + 1}/{_results.ResultsCount}";

        private void Move(Action navigate)
        {
            navigate();
            RaisePropertyChanged(nameof(FoundPhrase));
            RaisePropertyChanged(nameof(PositionText));
            ((DelegateCommand)JumpToPrevSearchResultCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)JumpToNextSearchResultCommand).RaiseCanExecuteChanged();
            _navigationRequests.OnNext(_results.NavigationTarget);
        }
    }
}
