using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Core.Api3.Common;
using Ralmetra.Core.Api3.Search;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Search.Items;
using Optional;

namespace Ralmetra.Search;

/// <summary>
/// Searches the catalogue through the multi-search client. The first page shows up to
/// <see cref="FirstPageLimit"/> results of each kind under its name, with a see-more item under a kind
/// that has more.
/// </summary>
public class SearchService : ISearchService
{
    public const int FirstPageLimit = 3;
    public const int LoadMoreLimit = 50;

    private readonly ISearchClientFactory _searchClientFactory;
    private readonly IPlatformInfo _platformInfo;
    private CancellationTokenSource _loadMoreCancellation = new();

    public SearchService(IContainer container)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        _searchClientFactory = container.Resolve<ISearchClientFactory>();
        _platformInfo = container.Resolve<IPlatformInfo>();
    }

    public async Task<Option<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>> SearchRemote(string searchText)
    {
        if (searchText == null)
        {
            throw new ArgumentNullException(nameof(searchText));
        }

        return (await Search(searchText, FirstPageLimit, 0, null, CancellationToken.None))
            .Map(result => FirstPageItems(result, searchText));
    }

    public async Task<Option<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>> LoadMoreRemote(
        Option<ISearchResultSeeMoreItem> item, string searchText, int offset = 0)
    {
        if (searchText == null)
        {
            throw new ArgumentNullException(nameof(searchText));
        }

        if (offset < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(offset), offset, "must not be negative");
        }

        var seeMore = item.Filter(x => x is ISearchResultSeeMoreRemoteItem).Map(x => (ISearchResultSeeMoreRemoteItem)x);
        if (!seeMore.HasValue)
        {
            return Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(Enumerable.Empty<ISearchItem>());
        }

        var itemType = seeMore.Map(x => x.ItemType).ValueOr(ItemType.Book);
        var token = _loadMoreCancellation.Token;
        var result = await Search(searchText, LoadMoreLimit, offset, itemType, token);
        // A load cancelled while it ran answers with no items rather than the late ones.
        if (token.IsCancellationRequested)
        {
            return Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(Enumerable.Empty<ISearchItem>());
        }

        return result.Map(x => ItemsOfType(x, itemType, int.MaxValue));
    }

    public Task CancelLoadMoreRemote()
    {
        var previous = Interlocked.Exchange(ref _loadMoreCancellation, new CancellationTokenSource());
        previous.Cancel();
        return Task.CompletedTask;
    }

    private async Task<Option<SearchResult, ISearchResultRemoteErrorItem>> Search(string searchText, int limit,
        int offset, ItemType? itemType, CancellationToken token)
    {
        try
        {
            var client = _searchClientFactory.CreateSearchClient();
            var request = new SearchRequest
            {
                SearchPhrase = searchText,
                Limit = limit,
                Offset = offset,
                ItemType = itemType,
                AllowAudio = true,
                IsFromGplay = _platformInfo.IsGooglePlayDistribution
            };
            var result = await client.SearchAsync(request);
            if (result.Status != SearchStatus.Ok)
            {
                this.LogDebug($"{nameof(Search)} status={result.Status} message={result.Message}");
                return Option.None<SearchResult, ISearchResultRemoteErrorItem>(ErrorItem());
            }

            return Option.Some<SearchResult, ISearchResultRemoteErrorItem>(result);
        }
        catch (Exception e)
        {
            this.LogWarning($"{nameof(Search)} {e}");
            return Option.None<SearchResult, ISearchResultRemoteErrorItem>(ErrorItem());
        }
    }

    private static ISearchResultRemoteErrorItem ErrorItem() =>
        new SearchResultRemoteErrorItem(StringResources.Search_RemoteError, StringResources.Retry);

    private static IEnumerable<ISearchItem> FirstPageItems(SearchResult result, string searchText)
    {
        var items = new List<ISearchItem>();
        AddKind(items, result, searchText, ItemType.Book, result.TotalBooksCount ?? result.Books.Length, StringResources.Search_HeaderBooks);
        AddKind(items, result, searchText, ItemType.Author, result.TotalAuthorsCount ?? result.Authors.Length, StringResources.Search_HeaderAuthors);
        AddKind(items, result, searchText, ItemType.Cycle, result.TotalCyclesCount ?? result.Cycles.Length, StringResources.Search_HeaderCycles);
        AddKind(items, result, searchText, ItemType.Publisher, result.TotalPublishersCount ?? result.Publishers.Length, StringResources.Search_HeaderPublishers);
        AddKind(items, result, searchText, ItemType.Lector, result.TotalLectorsCount ?? result.Lectors.Length, StringResources.Search_HeaderLectors);
        // The catalogue's own search page is offered only next to some results.
        if (items.Count > 0 && !string.IsNullOrEmpty(result.SearchUrl))
        {
            items.Add(new SearchResultSearchInCatalogueItem(StringResources.Search_InCatalogue, result.SearchUrl));
        }

        return items;
    }

    private static void AddKind(List<ISearchItem> items, SearchResult result, string searchText, ItemType itemType,
        int total, string header)
    {
        var found = ItemsOfType(result, itemType, FirstPageLimit).ToList();
        if (found.Count == 0)
        {
            return;
        }

        // A line between kinds, the kind's name over its results and, when it has more, the row
        // that opens all of them under them.
        if (items.Count > 0)
        {
            items.Add(new SearchResultSeparatorItem());
        }

        items.Add(new SearchResultGroupHeaderItem(header));
        items.AddRange(found);
        if (total > FirstPageLimit)
        {
            items.Add(new SearchResultSeeMoreRemoteItem(header, searchText, itemType, total));
        }
    }

    private static IEnumerable<ISearchItem> ItemsOfType(SearchResult result, ItemType itemType, int limit)
    {
        switch (itemType)
        {
            case ItemType.Book:
                return result.Books.Take(limit).Select(x => (ISearchItem)new SearchResultRemoteBookItem(x));
            case ItemType.Author:
                return result.Authors.Take(limit).Select(x => (ISearchItem)new SearchResultRemoteAuthorCollectionItem(x));
            case ItemType.Cycle:
                return result.Cycles.Take(limit).Select(x => (ISearchItem)new SearchResultRemoteCycleCollectionItem(x));
            case ItemType.Publisher:
                return result.Publishers.Take(limit).Select(x => (ISearchItem)new SearchResultRemotePublisherCollectionItem(x));
            case ItemType.Lector:
                return result.Lectors.Take(limit).Select(x => (ISearchItem)new SearchResultRemoteLectorCollectionItem(x));
            default:
                throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null);
        }
    }
}
