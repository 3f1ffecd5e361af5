using System.Reactive.Linq;
using Optional;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Search;
using Ralmetra.Search.Items;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The details of a see-more group: a failed page stays as an error item that stops loading more
/// until a retry replaces it with the page.
/// </summary>
public class SearchDetailsTests
{
    [Test]
    public void AFailedPage_StopsLoadMore_UntilRetryLoadsIt()
    {
        ImmediateScheduleProvider.Instance.Init(true);
        var service = new Mock<ISearchService>();
        var container = new DryIocAdapter();
        container.RegisterConstant(service.Object);
        var error = Mock.Of<ISearchResultRemoteErrorItem>();
        var book = Mock.Of<ISearchResultRemoteBookItem>();
        service.Setup(s => s.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), "book", 0))
            .ReturnsAsync(Option.None<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(error));
        using var sut = new SearchDetailsViewModel(container);

        sut.Search(Mock.Of<ISearchResultSeeMoreRemoteItem>(i => i.SearchText == "book" && i.Count == 4));

        Assert.That(sut.Items, Is.EqualTo(new[] { error }));
        Assert.IsFalse(sut.LoadMoreCommand.CanExecute(null));
        service.Setup(s => s.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), "book", 0))
            .ReturnsAsync(Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(new[] { book }));
        sut.RetryCommand.Execute(null);
        Assert.That(sut.Items, Is.EqualTo(new[] { book }));
        Assert.IsTrue(sut.LoadMoreCommand.CanExecute(null));
    }
}
