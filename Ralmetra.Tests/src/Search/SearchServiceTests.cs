/*
 * Exercises SearchService's SearchRemote and LoadMoreRemote methods against mocked dependencies.
 * Each test sets up the mocked search client factory so that CreateSearchClient either throws or
 * returns a client whose SearchAsync yields a canned SearchResult built by the CreateSearchResult
 * helpers. The test then constructs SearchService from the shared container and inspects the
 * returned result with Match. The first Match branch receives result items and the second receives
 * the error, so error-path tests pass in the second branch and item-path tests fail there. The
 * container is disposed after every test.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Api3.Common;
using Ralmetra.Core.Api3.Search;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Events.SynchronizeEvents;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.Search;
using Ralmetra.Search.Items;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Search;

/// <summary>
/// Holds one set of mocks and one container; the service under test only ever receives the
/// container.
/// </summary>
[TestFixture]
public class SearchServiceTests
{
    /// <summary>
    /// This is the only argument any SearchService here is built with, so the mocks can reach the
    /// service only through it. TearDown disposes it after each test.
    /// </summary>
    private DryIocAdapter _container = null!;
    private Mock<IScreenInfo> _screenInfo = null!;
    private Mock<IPlatformInfo> _platformInfo = null!;
    private Mock<IRealmFactory> _realmFactory = null!;
    /// <summary>
    /// This is the mock the tests configure most. A later Setup on CreateSearchClient overrides an
    /// earlier one in Moq, so each test's setup wins.
    /// </summary>
    private Mock<ISearchClientFactory> _searchClientFactory = null!;
    private Mock<ILayoutInfo> _layoutInfo = null!;
    private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository = null!;
    private Mock<IUnlimitedInfo> _unlimitedInfo = null!;
    /// <summary>
    /// This field is readonly and shared by every test, unlike the mock fields above it.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    /// <summary>
    /// Hands the repository mock's object to a caller-supplied query. The two overloads differ only
    /// in the delegate's return type, so the lambda's return type picks between Option&lt;long&gt;
    /// and bool.
    /// </summary>
    private Option<long> RunAgainstUnlimitedInfoRepository(
        Func<IUnlimitedInfoRepository, Option<long>> func) => func(_unlimitedInfoRepository.Object);

    private bool RunAgainstUnlimitedInfoRepository(
        Func<IUnlimitedInfoRepository, bool> func) => func(_unlimitedInfoRepository.Object);

    /// <summary>
    /// Each accessor returns the object behind its mock, so a receiver sees whatever setups the
    /// tests have applied.
    /// </summary>
    private IScreenInfo RunAgainstScreenInfo() => _screenInfo.Object;
    private IPlatformInfo RunAgainstPlatformInfo() => _platformInfo.Object;
    private IRealmFactory RunAgainstRealmFactory() => _realmFactory.Object;

    private ISearchClientFactory RunAgainstSearchClientFactory() =>
        _searchClientFactory.Object;

    private ILayoutInfo RunAgainstLayoutInfo() => _layoutInfo.Object;

    /// <summary>
    /// Runs after every test, so the state of one test's container cannot carry into the next.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        _container.Dispose();
    }

    /// <summary>
    /// Covers the failure path where client creation itself throws, so no search request is ever
    /// made.
    /// </summary>
    [Test]
    public async Task SearchRemote_WhenExceptionOccured_ReturnsSearchResultRemoteErrorItem()
    {
        // Throws<Exception> makes every CreateSearchClient call throw a plain Exception.
        _searchClientFactory
            .Setup(x => x.CreateSearchClient())
            .Throws<Exception>();
        var sut = new SearchService(_container);

        // SearchRemote is expected to report the failure in its result rather than let the
        // exception escape the await; an escaping exception fails the test.
        var result = await sut.SearchRemote("search text");

        // Assert.Pass ends the test as a success from inside the error branch; reaching the item
        // branch fails it.
        result.Match(
            items => { Assert.Fail("result is set"); },
            _ => { Assert.Pass(); }
        );
    }

    /// <summary>
    /// Every status here, including the cast value 555, is expected to produce the error branch
    /// rather than items.
    /// </summary>
    [TestCase(SearchStatus.BadFormat)]
    [TestCase(SearchStatus.NotAuthorized)]
    [TestCase(SearchStatus.NotFound)]
    [TestCase(SearchStatus.TooSmallString)]
    [TestCase((SearchStatus) 555)]
    public async Task SearchRemote_WhenStatusIsNotOk_ReturnsSearchResultRemoteErrorItem(SearchStatus searchStatus)
    {
        // Only Status is set, so the item arrays and totals keep whatever SearchResult defaults
        // to.
        SetupSearchClient(new SearchResult {Status = searchStatus});
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("search text");

        result.Match(
            _ => { Assert.Fail("result is set"); },
            _ => { Assert.Pass(); }
        );
    }

    /// <summary>
    /// Uses the same cast status 555 as above, now with a Message. Only publication of the event is
    /// checked, not its contents.
    /// </summary>
    [Test]
    public async Task
        SearchRemote_WhenSearchResultStatusIsMaintenance_SendsMaintenanceOnServerErrorEvent()
    {
        SetupSearchClient(new SearchResult
        {
            Status = (SearchStatus) 555,
            Message = "Maintenance test"
        });
        var sut = new SearchService(_container);

        var wasEventPublished = false;
        // The subscription is made before SearchRemote runs, so an event raised during the call is
        // not missed. Take(1) completes after the first event, and the using disposes the
        // subscription when the test ends.
        using var _ = EventsHub.EventsStream<MaintenanceOnServerError>()
            .Take(1)
            .Subscribe(_ => wasEventPublished = true);

        await sut.SearchRemote("search text");

        // The check relies on the event being published before SearchRemote's task completes.
        Assert.That(wasEventPublished);
    }

    /// <summary>
    /// Each case gives exactly one category a single result, plus one case with all five. An
    /// all-zero count set appears only in the url-not-set test below.
    /// </summary>
    [TestCase(1, 0, 0, 0, 0)]
    [TestCase(0, 1, 0, 0, 0)]
    [TestCase(0, 0, 1, 0, 0)]
    [TestCase(0, 0, 0, 1, 0)]
    [TestCase(0, 0, 0, 0, 1)]
    [TestCase(1, 1, 1, 1, 1)]
    public async Task
        SearchRemote_WhenResultSearchUrlIsSetAndSearchResultsAreAvailable_ResultsIncludeSearchInCatalogueItem
            (int authorsCount, int booksCount, int cyclesCount, int publishersCount, int lectorsCount)
    {
        // The non-null search url is what separates this test from the next one.
        var searchResult = CreateSearchResult(
            "https://catalog.example/search/test",
            authorsCount,
            booksCount,
            cyclesCount,
            publishersCount,
            lectorsCount
        );
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        // The test requires at least one catalogue item somewhere in the list; its position and
        // number are not checked.
        result.Match(
            items =>
            {
                Assert.That(items.Any(item => item is ISearchResultSearchInCatalogueItem));
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Uses the same count combinations as above plus all zeros. With a null url, no catalogue item
    /// may appear in any of them.
    /// </summary>
    [TestCase(0, 0, 0, 0, 0)]
    [TestCase(1, 0, 0, 0, 0)]
    [TestCase(0, 1, 0, 0, 0)]
    [TestCase(0, 0, 1, 0, 0)]
    [TestCase(0, 0, 0, 1, 0)]
    [TestCase(0, 0, 0, 0, 1)]
    [TestCase(1, 1, 1, 1, 1)]
    public async Task
        SearchRemote_WhenResultSearchUrlIsNotSet_ResultsNotIncludeSearchInCatalogueItem
            (int authorsCount, int booksCount, int cyclesCount, int publishersCount, int lectorsCount)
    {
        var searchResult = CreateSearchResult(
            null,
            authorsCount,
            booksCount,
            cyclesCount,
            publishersCount,
            lectorsCount
        );
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.IsFalse(items.Any(item => item is ISearchResultSearchInCatalogueItem));
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Together with the next test this fixes the boundary: a total of 4 must add a book see-more
    /// item, while 0 and 3 must not, so the threshold is strictly greater than 3.
    /// </summary>
    [Test]
    public async Task
        SearchRemote_WhenResultTotalBooksCountIsGreaterThan3_ResultIncludesSeeMoreBooksRemoteItem()
    {
        // Produces four books with ids 1 to 4 and TotalBooksCount 4, leaving every other category
        // empty.
        var searchResult = CreateSearchResult(booksCount: 4);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                // The property pattern matches only see-more items whose ItemType is Book, so a
                // see-more item for another category does not satisfy it.
                Assert.That(
                    items.Any(item => item is ISearchResultSeeMoreRemoteItem
                    {
                        ItemType: ItemType.Book
                    })
                );
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// 3 is the largest total with no see-more item; 0 checks an empty category.
    /// </summary>
    [TestCase(0)]
    [TestCase(3)]
    public async Task
        SearchRemote_WhenResultTotalBooksCountIsLessOrEqual3_ResultNotIncludeSeeMoreBooksRemoteItem(int booksCount)
    {
        var searchResult = CreateSearchResult(booksCount: booksCount);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.IsFalse(items.Any(item => item is ISearchResultSeeMoreRemoteItem
                {
                    ItemType: ItemType.Book
                }));
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Applies the same 4 versus 0 and 3 boundary as for books, here to authors.
    /// </summary>
    [Test]
    public async Task
        SearchRemote_WhenResultTotalAuthorsCountIsGreaterThan3_ResultIncludesSeeMoreAuthorsRemoteItem()
    {
        var searchResult = CreateSearchResult(authorsCount: 4);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.That(
                    items.Any(item => item is ISearchResultSeeMoreRemoteItem
                    {
                        ItemType: ItemType.Author
                    })
                );
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    [TestCase(0)]
    [TestCase(3)]
    public async Task
        SearchRemote_WhenResultTotalAuthorsCountIsLessOrEqual3_ResultNotIncludeSeeMoreAuthorsRemoteItem(int authorsCount)
    {
        var searchResult = CreateSearchResult(authorsCount: authorsCount);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.IsFalse(items.Any(item => item is ISearchResultSeeMoreRemoteItem
                {
                    ItemType: ItemType.Author
                }));
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Applies the same boundary to cycles; a cycle see-more item must appear only for totals above
    /// 3.
    /// </summary>
    [Test]
    public async Task
        SearchRemote_WhenResultTotalCyclesCountIsGreaterThan3_ResultIncludesSeeMoreCyclesRemoteItem()
    {
        var searchResult = CreateSearchResult(cyclesCount: 4);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.That(
                    items.Any(item => item is ISearchResultSeeMoreRemoteItem
                    {
                        ItemType: ItemType.Cycle
                    })
                );
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    [TestCase(0)]
    [TestCase(3)]
    public async Task
        SearchRemote_WhenResultTotalCyclesCountIsLessOrEqual3_ResultNotIncludeSeeMoreCyclesRemoteItem
            (int cyclesCount)
    {
        var searchResult = CreateSearchResult(cyclesCount: cyclesCount);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.IsFalse(items.Any(item => item is ISearchResultSeeMoreRemoteItem
                {
                    ItemType: ItemType.Cycle
                }));
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Applies the same boundary to publishers.
    /// </summary>
    [Test]
    public async Task
        SearchRemote_WhenResultTotalPublishersCountIsGreaterThan3_ResultIncludesSeeMorePublishersRemoteItem()
    {
        var searchResult = CreateSearchResult(publishersCount: 4);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.That(
                    items.Any(item => item is ISearchResultSeeMoreRemoteItem
                    {
                        ItemType: ItemType.Publisher
                    })
                );
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    [TestCase(0)]
    [TestCase(3)]
    public async Task
        SearchRemote_WhenResultTotalPublishersCountIsLessOrEqual3_ResultNotIncludeSeeMorePublishersRemoteItem
            (int publishersCount)
    {
        var searchResult = CreateSearchResult(publishersCount: publishersCount);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.IsFalse(items.Any(item => item is ISearchResultSeeMoreRemoteItem
                {
                    ItemType: ItemType.Publisher
                }));
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Applies the same boundary to lectors, which closes the set of five categories that
    /// CreateSearchResult can fill.
    /// </summary>
    [Test]
    public async Task
        SearchRemote_WhenResultTotalLectorsCountIsGreaterThan3_ResultIncludesSeeMoreLectorsRemoteItem()
    {
        var searchResult = CreateSearchResult(lectorsCount: 4);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.That(
                    items.Any(item => item is ISearchResultSeeMoreRemoteItem
                    {
                        ItemType: ItemType.Lector
                    })
                );
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    [TestCase(0)]
    [TestCase(3)]
    public async Task
        SearchRemote_WhenResultTotalLectorsCountIsLessOrEqual3_ResultNotIncludeSeeMoreLectorsRemoteItem(int lectorsCount)
    {
        var searchResult = CreateSearchResult(lectorsCount: lectorsCount);
        SetupSearchClient(searchResult);
        var sut = new SearchService(_container);

        var result = await sut.SearchRemote("test");

        result.Match(
            items =>
            {
                Assert.IsFalse(items.Any(item => item is ISearchResultSeeMoreRemoteItem
                {
                    ItemType: ItemType.Lector
                }));
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Validates the third, numeric argument. The other LoadMoreRemote calls here omit it and take
    /// its default.
    /// </summary>
    [Test]
    public void LoadMoreRemote_WhenGivenOffsetIsNegative_ArgumentOutOfRangeException()
    {
        var sut = new SearchService(_container);

        // GetAwaiter().GetResult() rethrows the task's exception unwrapped, so Assert.Throws sees
        // ArgumentOutOfRangeException instead of the AggregateException that Wait or Result would
        // give. It also catches the exception if it is thrown before any task is returned.
        Assert.Throws<ArgumentOutOfRangeException>(
            () => sut.LoadMoreRemote(Option.None<ISearchResultSeeMoreItem>(),  "test", -1).GetAwaiter().GetResult());
    }

    /// <summary>
    /// An absent item must give an empty list in the success branch, not an error.
    /// </summary>
    [Test]
    public async Task LoadMoreRemote_WhenItemIsNotSet_ReturnsNoResults()
    {
        var sut = new SearchService(_container);

        var result = await sut.LoadMoreRemote(
            Option.None<ISearchResultSeeMoreItem>(),
             "test");

        result.Match(
            items =>
            {
                Assert.AreEqual(0, items.Count());
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// A local see-more item still type-checks as ISearchResultSeeMoreItem, but the service is
    /// expected to return nothing for it.
    /// </summary>
    [Test]
    public async Task
        LoadMoreRemote_WhenItemIsNotSearchResultSeeMoreRemoteItem_ReturnsNoResults()
    {
        var sut = new SearchService(_container);

        // The mock has no setups, so any member read on it returns Moq's defaults.
        var item = new Mock<ISearchResultSeeMoreLocalItem>().Object;

        var result = await sut.LoadMoreRemote(
            Option.Some<ISearchResultSeeMoreItem>(item),
            "test");

        result.Match(
            items =>
            {
                Assert.AreEqual(0, items.Count());
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// A real remote see-more item is needed so that the service goes on to create the client,
    /// which then throws.
    /// </summary>
    [Test]
    public async Task LoadMoreRemote_WhenExceptionOccured_ReturnsSearchResultRemoteErrorItem()
    {
        _searchClientFactory
            .Setup(x => x.CreateSearchClient())
            .Throws<Exception>();
        var sut = new SearchService(_container);
        // Count 123 and ItemType Book are read through the mock's property getters.
        var item = CreateSearchResultSeeMoreRemoteItem(123, ItemType.Book);

        var result = await sut.LoadMoreRemote(
            Option.Some<ISearchResultSeeMoreItem>(item.Object),
            "test");

        result.Match(
            x => { Assert.Fail("result is set"); },
            _ => { Assert.Pass(); }
        );
    }

    /// <summary>
    /// Pairs each ItemType with the concrete item class the service must build for it.
    /// </summary>
    [TestCase(ItemType.Book, typeof(SearchResultRemoteBookItem))]
    [TestCase(ItemType.Author, typeof(SearchResultRemoteAuthorCollectionItem))]
    [TestCase(ItemType.Publisher, typeof(SearchResultRemotePublisherCollectionItem))]
    [TestCase(ItemType.Cycle, typeof(SearchResultRemoteCycleCollectionItem))]
    [TestCase(ItemType.Lector, typeof(SearchResultRemoteLectorCollectionItem))]
    public async Task
        LoadMoreRemote_WhenResponseStatusIsOk_ReturnsSearchResultsOfGivenType(ItemType itemType, Type resultItemType)
    {
        // This call resolves to the (int, ItemType) overload, so the response holds 123 entries in
        // the one category named by itemType.
        var responseResult = CreateSearchResult(123, itemType);
        SetupSearchClient(responseResult);
        var sut = new SearchService(_container);
        // Uses the same count as the response, so the 123 items expected below all come from one
        // request.
        var item = CreateSearchResultSeeMoreRemoteItem(123, itemType);

        var result = await sut.LoadMoreRemote(
             Option.Some<ISearchResultSeeMoreItem>(item.Object),
            "test");

        result.Match(
            items =>
            {
                // Assert.Multiple reports a count failure and a type failure together rather than
                // stopping at the first.
                Assert.Multiple(() =>
                {
                    var list = items.ToList();
                    Assert.AreEqual(123, list.Count);
                    // Compares exact runtime types, so a subclass of the expected class would
                    // fail.
                    Assert.That(list.All(item => item.GetType() == resultItemType));
                });
            },
             _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Cancellation is started inside the factory call, which happens while LoadMoreRemote is
    /// running and before the search response reaches the service.
    /// </summary>
    [Test]
    public async Task LoadMoreRemote_WhenCancelledBeforeRemoteResultReceived_ReturnsNoResultItems()
    {
        var sut = new SearchService(_container);
        var responseResult = CreateSearchResult();
        // The client is built here rather than by SetupSearchClient because the factory setup also
        // needs a Callback.
        Mock<IAsyncMultiSearchApi> searchClient = new();
        searchClient
            .Setup(x => x.SearchAsync(It.IsAny<SearchRequest>()))
            .Returns(Task.FromResult(responseResult));
        // Callback runs before Returns hands back the client. Moq does not await the async lambda,
        // so only the part of CancelLoadMoreRemote before its first await is sure to run inside
        // the factory call. A cancelled load must yield an empty list in the success branch.
        _searchClientFactory
            .Setup(x => x.CreateSearchClient())
            .Callback(async () => { await sut.CancelLoadMoreRemote(); }).Returns(searchClient.Object);
        var item = CreateSearchResultSeeMoreRemoteItem(123, ItemType.Book);

        var result = await sut.LoadMoreRemote(
            Option.Some<ISearchResultSeeMoreItem>(item.Object),
            "test");

        result.Match(
            items =>
            {
                Assert.AreEqual(0, items.Count());
            },
            _ => { Assert.Fail("result is not set"); }
        );
    }

    /// <summary>
    /// Delegates to the shared null-guard utilities for every constructor and every public method
    /// of SearchService.
    /// </summary>
    [Test]
    public void VerifySearchServiceNullGuards()
    {
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(SearchService));
        NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(SearchService));
    }

    /// <summary>
    /// Overrides any earlier CreateSearchClient setup so that it returns a fresh client answering
    /// with searchResult.
    /// </summary>
    private void SetupSearchClient(SearchResult searchResult)
    {
        var searchClient = CreateSearchClient(searchResult);
        _searchClientFactory
            .Setup(x => x.CreateSearchClient())
            .Returns(searchClient.Object);
    }

    /// <summary>
    /// It.IsAny makes every SearchAsync call, whatever the request, return the same completed task,
    /// so all requests in one test see one result instance.
    /// </summary>
    private static Mock<IAsyncMultiSearchApi> CreateSearchClient(SearchResult searchResult)
    {
        Mock<IAsyncMultiSearchApi> searchClient = new();
        searchClient
            .Setup(x => x.SearchAsync(It.IsAny<SearchRequest>()))
            .Returns(Task.FromResult(searchResult));
        return searchClient;
    }

    /// <summary>
    /// Only Count and ItemType are set up; any other member returns Moq's default.
    /// </summary>
    private static Mock<ISearchResultSeeMoreRemoteItem>
        CreateSearchResultSeeMoreRemoteItem(int count, ItemType itemType)
    {
        var item = new Mock<ISearchResultSeeMoreRemoteItem>();
        item.SetupGet(x => x.Count).Returns(count);
        item.SetupGet(x => x.ItemType).Returns(itemType);
        return item;
    }

    /// <summary>
    /// Puts resultsCount items in the one category named by itemType and leaves the others empty.
    /// For example, (123, ItemType.Lector) gives 123 lectors and zero totals elsewhere. Any other
    /// ItemType value throws ArgumentOutOfRangeException.
    /// </summary>
    private static SearchResult CreateSearchResult(int resultsCount, ItemType itemType)
        => itemType switch
        {
            ItemType.Author => CreateSearchResult(authorsCount: resultsCount),
            ItemType.Book => CreateSearchResult(booksCount: resultsCount),
            ItemType.Cycle => CreateSearchResult(cyclesCount: resultsCount),
            ItemType.Lector => CreateSearchResult(lectorsCount: resultsCount),
            ItemType.Publisher => CreateSearchResult(publishersCount: resultsCount),
            _ => throw new ArgumentOutOfRangeException(nameof(itemType))
        };

    /// <summary>
    /// Status is always Ok, and each total equals its array length; booksCount 4 gives books with
    /// ids 1 to 4 and TotalBooksCount 4. A count of 0 gives an empty array, since
    /// Enumerable.Range(1, 0) is empty. A negative count makes Enumerable.Range throw.
    /// </summary>
    private static SearchResult CreateSearchResult(
        string? searchUrl = null,
        int authorsCount = 0,
        int booksCount = 0,
        int cyclesCount = 0,
        int publishersCount = 0,
        int lectorsCount = 0
    )
    {
        return new SearchResult
        {
            SearchUrl = searchUrl,
            Status = SearchStatus.Ok,
            Authors = Enumerable.Range(1, authorsCount).Select(CreateAuthorItem).ToArray(),
            TotalAuthorsCount = authorsCount,
            Books = Enumerable.Range(1, booksCount).Select(CreateBookItem).ToArray(),
            TotalBooksCount = booksCount,
            Cycles = Enumerable.Range(1, cyclesCount).Select(CreateCycleItem).ToArray(),
            TotalCyclesCount = cyclesCount,
            Publishers = Enumerable.Range(1, publishersCount).Select(CreatePublisherItem).ToArray(),
            TotalPublishersCount = publishersCount,
            Lectors = Enumerable.Range(1, lectorsCount).Select(CreateLectorItem).ToArray(),
            TotalLectorsCount = lectorsCount,
        };
    }

    /// <summary>
    /// Each item factory takes its id from the Enumerable.Range sequence and builds a per-type
    /// catalogue address from that id.
    /// </summary>
    private static AuthorItem CreateAuthorItem(int id) => new(id, $"https://catalog.example/catalogue/author/{id}");

    private static BookItem CreateBookItem(int id) => new(id, $"https://catalog.example/catalogue/book/{id}");

    private static CycleItem CreateCycleItem(int id) => new(id, $"https://catalog.example/catalogue/cycle/{id}");

    private static PublisherItem CreatePublisherItem(int id) => new(id, $"https://catalog.example/catalogue/publisher/{id}");

    private static LectorItem CreateLectorItem(int id) => new(id, $"https://catalog.example/catalogue/lector/{id}");
}
