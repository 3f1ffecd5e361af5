using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Epub;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Viewer.Search;

namespace Ralmetra.Viewer.Menu
{
    /// <summary>
    /// The reader's menu over an open book: its buttons ask for the way back, the contents, the
    /// player, the reader settings and the bookmark of the page; its search field searches the book
    /// as the text changes (a new text stops the search before it) and lists what it finds; a
    /// result chosen is asked for with the other results around it.
    /// </summary>
    public class ViewerMenuViewModel : BindableBase, IViewerMenuViewModel, ISearchSourceNavigation
    {
        private readonly IViewerNavigationService _navigationService;
        private readonly Option<IEpubSearchEngine> _searchEngine;
        private readonly IChapter[] _chapters;
        private readonly Subject<MenuTargetNavigation> _navigationRequests = new Subject<MenuTargetNavigation>();
        private readonly Subject<Unit> _previousPositionRequests = new Subject<Unit>();
        private readonly Subject<double> _bookPercentRequests = new Subject<double>();
        private readonly Subject<BottomMenuText> _bottomTextToggles = new Subject<BottomMenuText>();
        private readonly Subject<SearchResults> _searchResultRequests = new Subject<SearchResults>();
        private readonly SerialDisposable _search = new SerialDisposable();

        private bool _isSearchActive;
        private string _searchText = string.Empty;
        private bool _showSearchProgress;
        private bool _searchFinished;

        public ViewerMenuViewModel(IViewerViewModel viewer, IViewerNavigationService navigationService, Option<IEpubSearchEngine> searchEngine, IChapter[] chapters)
        {
            Viewer = viewer ?? throw new ArgumentNullException(nameof(viewer));
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            _searchEngine = searchEngine;
            _chapters = chapters ?? throw new ArgumentNullException(nameof(chapters));

            NavigateCommand = new DelegateCommand<object>(target => Navigate((MenuTargetNavigation)target));
            ShowSettingsCommand = new DelegateCommand(() => _ = _navigationService.NavigateToSettingsPopupAsync());
            RequestJumpToPreviousPositionCommand = new DelegateCommand(() => _previousPositionRequests.OnNext(Unit.Default));
            RequestJumpToBookPercentCommand = new DelegateCommand<object>(percent => _bookPercentRequests.OnNext(Convert.ToDouble(percent)));
            ToggleMenuBottomTextCommand = new DelegateCommand<object>(text => _bottomTextToggles.OnNext((BottomMenuText)text));
            ActivateSearchCommand = new DelegateCommand(() => IsSearchActive = true);
            ToggleBookmarkCommand = new DelegateCommand(() => Viewer.ToggleBookmark());
            ClearSearchTextCommand = new DelegateCommand(() => SearchText = string.Empty);
            RequestJumpToSearchResultCommand = new DelegateCommand<EpubTextSearchResult>(result =>
                _searchResultRequests.OnNext(new SearchResults(Results.ToList(), result)));
        }

        public IViewerViewModel Viewer { get; }

        public IReaderSettings Settings => Viewer.ReaderSettings;

        public IObservable<MenuTargetNavigation> NavigationRequestStream => _navigationRequests.AsObservable();
        public IObservable<Unit> RequestJumpToPreviousPositionStream => _previousPositionRequests.AsObservable();
        public IObservable<double> RequestJumpToBookPercentStream => _bookPercentRequests.AsObservable();
        public IObservable<BottomMenuText> ToggleMenuBottomTextStream => _bottomTextToggles.AsObservable();
        public IObservable<SearchResults> RequestJumpToSearchResultStream => _searchResultRequests.AsObservable();

        public ICommand NavigateCommand { get; }
        public ICommand ShowSettingsCommand { get; }
        public ICommand RequestJumpToPreviousPositionCommand { get; }
        public ICommand RequestJumpToBookPercentCommand { get; }
        public ICommand ToggleMenuBottomTextCommand { get; }
        public ICommand ActivateSearchCommand { get; }
        public ICommand ToggleBookmarkCommand { get; }
        public ICommand ClearSearchTextCommand { get; }
        public ICommand RequestJumpToSearchResultCommand { get; }

        public ExtendedObservableCollection<EpubTextSearchResult> Results { get; } = new ExtendedObservableCollection<EpubTextSearchResult>();

        public bool IsSearchActive
        {
            get => _isSearchActive;
            private set => SetProperty(ref _isSearchActive, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value ?? string.Empty))
                {
                    RaisePropertyChanged(nameof(CanClearSearch));
                    Search(_searchText.Trim());
                }
            }
        }

        public bool CanClearSearch => !string.IsNullOrEmpty(SearchText);

        public bool ShowSearchProgress
        {
            get => _showSearchProgress;
            private set => SetProperty(ref _showSearchProgress, value);
        }

        public bool HasNoSearchResults => _searchFinished && Results.Count == 0;

        public string NoSearchResultText => StringResources.search_not_found;

        public void DeactivateSearch()
        {
            SearchText = string.Empty;
            IsSearchActive = false;
        }

        public bool HandleBackPressed()
        {
            if (!IsSearchActive)
            {
                return false;
            }

            DeactivateSearch();
            return true;
        }

        public void HandleCloseView() => DeactivateSearch();

        /// <summary>
        /// Back closes an open search instead of the reader.
        /// </summary>
        private void Navigate(MenuTargetNavigation target)
        {
            if (target == MenuTargetNavigation.Back && HandleBackPressed())
            {
                return;
            }

            _navigationRequests.OnNext(target);
        }

        private void Search(string text)
        {
            _search.Disposable = Disposable.Empty;
            Results.Clear();
            SetSearchFinished(false);
            if (text.Length == 0 || !_searchEngine.HasValue)
            {
                ShowSearchProgress = false;
                return;
            }

            ShowSearchProgress = true;
            _searchEngine.MatchSome(engine =>
                _search.Disposable = Observable.Create<EpubSearchResult>((observer, token) => engine.SearchInEbook(_chapters, text, observer, token))
                    .ObserveOnUI()
                    .Subscribe(result => Results.Add(new EpubTextSearchResult(result)), _ => EndSearch(), EndSearch));
        }

        private void EndSearch()
        {
            ShowSearchProgress = false;
            SetSearchFinished(true);
        }

        private void SetSearchFinished(bool finished)
        {
            _searchFinished = finished;
            RaisePropertyChanged(nameof(HasNoSearchResults));
        }

        public void Dispose()
        {
            _search.Dispose();
            _navigationRequests.OnCompleted();
            _searchResultRequests.OnCompleted();
        }
    }
}
