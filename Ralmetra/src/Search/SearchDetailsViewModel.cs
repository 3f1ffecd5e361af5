using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Search.Items;
using MvvmHelpers;
using Optional;
using Prism.Commands;

namespace Ralmetra.Search
{
    /// <summary>
    /// All results of one see-more group, loaded page by page. A failed page leaves its error item
    /// at the end of the list until a retry.
    /// </summary>
    public class SearchDetailsViewModel : SearchViewModel<ObservableRangeCollection<ISearchItem>, ISearchItem>,
        ISearchDetailsViewModel
    {
        private readonly Subject<Unit> _goBackRequests = new();
        private IDisposable _loading = System.Reactive.Disposables.Disposable.Empty;

        public SearchDetailsViewModel(IContainer container) : base(container)
        {
            LoadMoreCommand = new DelegateCommand(LoadMore, CanLoadMore);
            GoBackCommand = new DelegateCommand(() => _goBackRequests.OnNext(Unit.Default));
        }

        public override ObservableRangeCollection<ISearchItem> Items { get; protected set; } = new();

        public IObservable<Unit> GoBackRequestStream => _goBackRequests;

        private string _header = string.Empty;

        public string Header
        {
            get => _header;
            private set => SetProperty(ref _header, value);
        }

        public Option<ISearchResultSeeMoreItem> Item { get; private set; } = Option.None<ISearchResultSeeMoreItem>();

        private bool _isSearching;

        public bool IsSearching
        {
            get => _isSearching;
            private set
            {
                SetProperty(ref _isSearching, value);
                RaiseCanExecuteChanged();
            }
        }

        public ICommand LoadMoreCommand { get; }
        public ICommand GoBackCommand { get; }

        public void Search(ISearchResultSeeMoreItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            Clear();
            Item = item.Some();
            Header = item.Header;
            SearchText = item.SearchText;
            LoadMore();
        }

        public void Clear()
        {
            _loading.Dispose();
            SearchService.CancelLoadMoreRemote();
            Item = Option.None<ISearchResultSeeMoreItem>();
            Items.Clear();
            IsSearching = false;
        }

        private int LoadedCount => Items.Count(x => x is not ISearchResultRemoteErrorItem);

        private bool HasErrorItem => Items.Any(x => x is ISearchResultRemoteErrorItem);

        /// <summary>
        /// More is available while fewer results are loaded than the group counts.
        /// </summary>
        private bool MoreAvailable => Item.Map(x => x is not ISearchResultSeeMoreRemoteItem remote || LoadedCount < remote.Count)
            .ValueOr(false);

        private bool CanLoadMore() => Item.HasValue && !IsSearching && !HasErrorItem && MoreAvailable;

        protected override bool CanRetry() => Item.HasValue && !IsSearching && HasErrorItem && MoreAvailable;

        protected override void Retry()
        {
            foreach (var error in Items.Where(x => x is ISearchResultRemoteErrorItem).ToList())
            {
                Items.Remove(error);
            }

            LoadMore();
        }

        private void LoadMore()
        {
            IsSearching = true;
            var item = Item;
            _loading = Observable.FromAsync(() => SearchService.LoadMoreRemote(item, SearchText, LoadedCount))
                .ObserveOnUI()
                .Subscribe(result =>
                {
                    result.Match(items => Items.AddRange(items), error => Items.Add(error));
                    IsSearching = false;
                }, e =>
                {
                    this.LogWarning($"{nameof(LoadMore)}", e);
                    IsSearching = false;
                });
        }

        private void RaiseCanExecuteChanged()
        {
            (LoadMoreCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            (RetryCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }

        public void OnAppear()
        {
            AnalyticsEvents.ScreenShown.Publish(nameof(SearchDetailsViewModel));
        }

        /// <summary>
        /// A page still loading when the view goes away is dropped.
        /// </summary>
        public void OnDisappear()
        {
            SearchService.CancelLoadMoreRemote();
        }

        public override void Dispose()
        {
            _loading.Dispose();
            base.Dispose();
        }
    }
}
