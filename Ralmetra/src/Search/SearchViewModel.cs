using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Search.Items;
using Ralmetra.ViewModels;
using Prism.Commands;

namespace Ralmetra.Search
{
    /// <summary>
    /// What the search views share: the phrase, the shown items and the commands of a tapped item.
    /// </summary>
    public abstract class SearchViewModel<TItems, TItem> : ViewModelBase, ISearchViewModelCommands, IDisposable
        where TItems : IEnumerable<TItem> where TItem : ISearchItem
    {
        protected readonly ISearchService SearchService;
        protected readonly CompositeDisposable Subscriptions = new();
        private readonly IContainer _container;

        protected SearchViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            SearchService = container.Resolve<ISearchService>();
            SearchItemTappedCommand = new DelegateCommand<ISearchItem>(OnSearchItemTapped);
            RetryCommand = new DelegateCommand(Retry, CanRetry);
            ShowPublicationOptionsCommand = new DelegateCommand<ISearchItem>(ShowPublicationOptions);
        }

        public abstract TItems Items { get; protected set; }

        private string _searchText = string.Empty;

        public virtual string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value ?? string.Empty);
        }

        public ICommand SearchItemTappedCommand { get; }
        public ICommand RetryCommand { get; }
        public ICommand ShowPublicationOptionsCommand { get; }

        protected abstract void Retry();

        protected virtual bool CanRetry() => true;

        /// <summary>
        /// A book, collection or catalogue item opens its catalogue page in the catalogue tab; an
        /// error item retries.
        /// </summary>
        protected virtual void OnSearchItemTapped(ISearchItem item)
        {
            switch (item)
            {
                case ISearchResultRemoteBookItem book:
                    OpenInCatalogue(book.BookItem.CatalogueUrl);
                    break;
                case ISearchResultRemoteAuthorCollectionItem author:
                    OpenInCatalogue(author.AuthorItem.CatalogueUrl);
                    break;
                case ISearchResultRemoteCycleCollectionItem cycle:
                    OpenInCatalogue(cycle.CycleItem.CatalogueUrl);
                    break;
                case ISearchResultRemotePublisherCollectionItem publisher:
                    OpenInCatalogue(publisher.PublisherItem.CatalogueUrl);
                    break;
                case ISearchResultRemoteLectorCollectionItem lector:
                    OpenInCatalogue(lector.LectorItem.CatalogueUrl);
                    break;
                case ISearchResultSearchInCatalogueItem catalogue:
                    OpenInCatalogue(catalogue.Url);
                    break;
                case ISearchResultRemoteErrorItem:
                    if (CanRetry())
                    {
                        Retry();
                    }

                    break;
            }
        }

        private void OpenInCatalogue(string url)
        {
            _container.Resolve<IMainScreenTabsController>().RequestCatalogueTab(url, MainScreenTab.Search);
        }

        /// <summary>
        /// The options of a book on the shelf; only the shelf's own books (local results) have them.
        /// </summary>
        private void ShowPublicationOptions(ISearchItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            this.LogDebug($"{nameof(ShowPublicationOptions)} no options for {item.GetType().Name}");
        }

        public virtual void Dispose()
        {
            Subscriptions.Clear();
        }
    }

    /// <summary>
    /// The search screen: a valid phrase is searched in the catalogue, and the results replace the
    /// items; a see-more item asks for the details view.
    /// </summary>
    public class SearchViewModel : SearchViewModel<IEnumerable<ISearchItem>, ISearchItem>, ISearchViewModel
    {
        private readonly Subject<string> _searchRequests = new();
        private readonly Subject<ISearchResultSeeMoreItem> _navigateToSearchDetails = new();

        public SearchViewModel(IContainer container) : base(container)
        {
            DeleteSearchItemTappedCommand = new DelegateCommand<ISearchItem>(DeleteSearchItem);
            // A newer phrase replaces the search still under way for an older one.
            _searchRequests
                .Select(text => HasValid(text)
                    ? Search(text)
                    : Observable.Return((Enumerable.Empty<ISearchItem>(), false, new List<ISearchItem>())))
                .Switch()
                .ObserveOnUI()
                .Subscribe(result =>
                {
                    Items = result.Item1;
                    NoSearchResult = result.Item2;
                    IsSearching = false;
                })
                .DisposeWith(Subscriptions);
        }

        private IEnumerable<ISearchItem> _items = Enumerable.Empty<ISearchItem>();

        public override IEnumerable<ISearchItem> Items
        {
            get => _items;
            protected set => SetProperty(ref _items, value);
        }

        public override string SearchText
        {
            get => base.SearchText;
            set
            {
                if (base.SearchText == (value ?? string.Empty))
                {
                    return;
                }

                base.SearchText = value;
                RaisePropertyChanged(nameof(HasValidSearchText));
                IsSearching = HasValidSearchText;
                _searchRequests.OnNext(SearchText);
            }
        }

        /// <summary>
        /// A phrase of blanks only is not searched.
        /// </summary>
        public bool HasValidSearchText => HasValid(SearchText);

        public ICommand DeleteSearchItemTappedCommand { get; }

        public IObservable<ISearchResultSeeMoreItem> NavigateToSearchDetailsRequestStream => _navigateToSearchDetails;

        private bool _noSearchResult;

        public bool NoSearchResult
        {
            get => _noSearchResult;
            private set => SetProperty(ref _noSearchResult, value);
        }

        public string NoSearchResultText => StringResources.Search_NoResult;

        private bool _isSearching;

        public bool IsSearching
        {
            get => _isSearching;
            private set => SetProperty(ref _isSearching, value);
        }

        private static bool HasValid(string text) => !string.IsNullOrWhiteSpace(text);

        /// <summary>
        /// The items to show, whether nothing was found, and the remote results alone. A failed
        /// search shows its error item.
        /// </summary>
        protected IObservable<(IEnumerable<ISearchItem>, bool, List<ISearchItem>)> Search(string searchText)
        {
            return Observable.FromAsync(() => SearchService.SearchRemote(searchText))
                .Select(result => result.Match(
                    items =>
                    {
                        var remote = items.ToList();
                        return ((IEnumerable<ISearchItem>)remote, remote.Count == 0, remote);
                    },
                    error => ((IEnumerable<ISearchItem>)new ISearchItem[] { error }, false, new List<ISearchItem>())));
        }

        protected override void Retry()
        {
            IsSearching = HasValidSearchText;
            _searchRequests.OnNext(SearchText);
        }

        protected override void OnSearchItemTapped(ISearchItem item)
        {
            if (item is ISearchResultSeeMoreItem seeMore)
            {
                _navigateToSearchDetails.OnNext(seeMore);
                return;
            }

            if (item is IRecentlySearchedItem recent)
            {
                SearchText = recent.Text;
                return;
            }

            base.OnSearchItemTapped(item);
        }

        private void DeleteSearchItem(ISearchItem item)
        {
            Items = Items.Where(x => !ReferenceEquals(x, item)).ToList();
        }

        public override void Dispose()
        {
            base.Dispose();
            _searchRequests.OnCompleted();
        }
    }
}
