/*
 * Tests for PlaybackSearchService.SearchForReadyToPlayPublication, which takes four optional
 * strings and returns the LocalId of a matching publication or None. By the calls here, the first
 * argument is a free query, the third a title and the fourth an author, while the second is always
 * either None or "focued". The realm factory mock's UseRepository runs the service's function
 * directly against a repository mock. The availability service mock returns a list holding a
 * single publication built in CreateSut, so each search has exactly one candidate, with title
 * "title" and author "author".
 */
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Player;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Tests.Player;

[TestFixture]
public class PlaybackSearchServiceTests
{
    /// <summary>
    /// Made anew for every test; the realm factory hands the search the repository mock.
    /// </summary>
    private Mock<IRealmFactory> _realmFactory = null!;
    /// <summary>
    /// Loose mock: members without a setup return defaults instead of throwing.
    /// </summary>
    private Mock<IPublicationAvailabilityService> _publicationAvailabilityService = null!;
    private Mock<IPublicationRepository> _publicationRepository = null!;

    [SetUp]
    public void SetUp()
    {
        // Mocks are recreated in SetUp, so setups from one test do not carry into the next.
        _realmFactory = new Mock<IRealmFactory>();
        _publicationAvailabilityService = new Mock<IPublicationAvailabilityService>();
        _publicationRepository = new Mock<IPublicationRepository>();
        // Any function from repository to Option<Guid> is accepted and passed on to
        // UsePublicationRepository, so the service's lambda runs synchronously on the repository
        // mock.
        _realmFactory.Setup(x => x.UseRepository(It.IsAny<Func<IPublicationRepository, Optional.Option<Guid>>>()))
            .Returns<Func<IPublicationRepository, Optional.Option<Guid>>>(UsePublicationRepository);
    }
    
    [Test]
    public void Creation_ThrowsANE_RealmFactoryIsNull() =>
        Assert.Throws<ArgumentNullException>(() => new PlaybackSearchService(null!, _publicationAvailabilityService.Object));

    [Test]
    public void Creation_ThrowsANE_PublicationAvailabilityServiceIsNull() =>
        Assert.Throws<ArgumentNullException>(() => new PlaybackSearchService(_realmFactory.Object, null!));

    [Test]
    public void SearchForReadyToPlayPublication_ReturnsNone_AllParametersAreEmpty()
    {
        // No CreateSut here, so no publication list is set up; with all four inputs None the
        // result must be None.
        var result = new PlaybackSearchService(_realmFactory.Object, _publicationAvailabilityService.Object)
            .SearchForReadyToPlayPublication(Option.None<string>(), Option.None<string>(), Option.None<string>(), Option.None<string>());
        Assert.IsFalse(result.HasValue);
    }

    [TestCase("author", true)]
    [TestCase("xyz", false)]
    public void SearchForReadyToPlayPublication_PublicationWithAuthor_FocusedSearchForAuthor(string author, bool exists)
    {
        var id = Guid.NewGuid();
        var sut = CreateSut(id, title: "title", author: "author");
        // Only the author is given besides the second argument: "author" equals the publication's
        // author and finds it, while "xyz" finds nothing.
        var result = sut.SearchForReadyToPlayPublication(Option.None<string>(), Option.Some("focued"), Option.None<string>(), Option.Some(author));
        Assert.AreEqual(exists, result.HasValue);
        if (exists)
            Assert.AreEqual(id, result.ValueOrFailure());
    }

    /// <summary>
    /// All four cases share one publication; only the case where both title and author match finds
    /// it. For example author "author" with title "zxc" gives None, so both filters must hold
    /// together.
    /// </summary>
    [TestCase("author", "title", true)]
    [TestCase("xyz", "title", false)]
    [TestCase("xyz", "zxc", false)]
    [TestCase("author", "zxc", false)]
    public void SearchForReadyToPlayPublication_PublicationWithAuthorAndTitle_FocusedSearchForAuthorAndTitle(string author, string title, bool exists)
    {
        var id = Guid.NewGuid();
        var sut = CreateSut(id, title: "title", author: "author");
        var result = sut.SearchForReadyToPlayPublication(Option.None<string>(), Option.Some("focued"), Option.Some(title), Option.Some(author));
        Assert.AreEqual(exists, result.HasValue);
        if (exists)
            Assert.AreEqual(id, result.ValueOrFailure());
    }

    [TestCase("title", true)]
    [TestCase("zxc", false)]
    public void SearchForReadyToPlayPublication_PublicationWithTitle_FocusedSearchForTitle(string title, bool exists)
    {
        var id = Guid.NewGuid();
        var sut = CreateSut(id, title: "title", author: "author");
        // A title alone, with the second argument set, matches on Title: "title" finds the
        // publication and "zxc" does not.
        var result = sut.SearchForReadyToPlayPublication(Option.None<string>(), Option.Some("focued"), Option.Some(title), Option.None<string>());
        Assert.AreEqual(exists, result.HasValue);
        if (exists)
            Assert.AreEqual(id, result.ValueOrFailure());
    }

    /// <summary>
    /// The query matches either field: "title" hits Title, "author" hits Author, and "zxc" hits
    /// neither.
    /// </summary>
    [TestCase("title", true)]
    [TestCase("author", true)]
    [TestCase("zxc", false)]
    public void SearchForReadyToPlayPublication_PublicationWithTitleOrAuthor_FocusedSearchWithQuery(string query, bool exists)
    {
        var id = Guid.NewGuid();
        var sut = CreateSut(id, title: "title", author: "author");
        var result = sut.SearchForReadyToPlayPublication(Option.Some(query), Option.Some("focued"), Option.None<string>(), Option.None<string>());
        Assert.AreEqual(exists, result.HasValue);
        if (exists)
            Assert.AreEqual(id, result.ValueOrFailure());
    }

    /// <summary>
    /// The same query cases as above, without the second argument, must give the same outcomes.
    /// </summary>
    [TestCase("title", true)]
    [TestCase("author", true)]
    [TestCase("zxc", false)]
    public void SearchForReadyToPlayPublication_PublicationWithTitleOrAuthor_SearchWithQuery(string query, bool exists)
    {
        var id = Guid.NewGuid();
        var sut = CreateSut(id, title: "title", author: "author");
        var result = sut.SearchForReadyToPlayPublication(Option.Some(query), Option.None<string>(), Option.None<string>(), Option.None<string>());
        Assert.AreEqual(exists, result.HasValue);
        if (exists)
            Assert.AreEqual(id, result.ValueOrFailure());
    }
    
    /// <summary>
    /// Builds the service over a single publication with the given id, title and author.
    /// </summary>
    private PlaybackSearchService CreateSut(Guid publicationId, string title, string author)
    {
        // Strict, so reading any member of the publication other than LocalId, Title or Author
        // throws.
        var publication = new Mock<IPublication>(MockBehavior.Strict);
        publication.Setup(x => x.LocalId)
                   .Returns(publicationId);
        publication.Setup(x => x.Title)
                   .Returns(title);
        publication.Setup(x => x.Author)
                   .Returns(author);
        
        // Returns takes a factory, so each call to the availability service gets a new one-item
        // list.
        _publicationAvailabilityService
            .Setup(x => x.AvailablePublicationsForPlayback(It.IsAny<IPublicationRepository>()))
            .Returns(() => new List<IPublication>()
            {
                publication.Object
            });

        // Created after the setups above.
        return new PlaybackSearchService(_realmFactory.Object, _publicationAvailabilityService.Object);
    }

    /// <summary>
    /// Stands in for the realm factory: runs the service's function on the repository mock and
    /// returns its result as is.
    /// </summary>
    private Optional.Option<Guid> UsePublicationRepository(Func<IPublicationRepository, Optional.Option<Guid>> action)
    {
        return action.Invoke(_publicationRepository.Object);
    }
}
