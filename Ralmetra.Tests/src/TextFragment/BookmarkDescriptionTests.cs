/*
 * Checks the default names that bookmark descriptions build for ebook, audiobook and
 * text-to-speech positions, and how a name already taken by an existing bookmark is made unique.
 * SetUp creates a fresh publication mock and registers mocked publication and chapter services in
 * a container passed to IoCContainer.ConfigureContainer. The description constructors get only the
 * publication id, so the mocks reach the code under test through that container. Each test gives
 * the publication zero or two named bookmarks, builds a description and compares UniqueName() with
 * the expected string.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Bookmarks;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.TextFragment;
using Microsoft.Maui.Graphics;
using Moq;
using NUnit.Framework;
using Optional;
using Color = Microsoft.Maui.Graphics.Color;

namespace Ralmetra.Tests.TextFragment;

[TestFixture]
public class BookmarkDescriptionTests
{
    private IContainer _container = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;
    private IRealmFactory _realmFactory = null!;
    private Mock<IReadRepository<IPublication>> _publicationReadRepository = null!;
    private Mock<IEbookChapterService> _ebookChapterService = null!;

    private Guid _publicationLocalId;
    private EpubPosition _currentPosition;
    private EpubPosition _startPosition;
    private EpubPosition _endPosition;
    private List<ChapterBookmark> _chapters = null!;
    private Mock<IPublication> _publication = null!;
    private Mock<IBookmark> _firstBookmark = null!;
    private Mock<IBookmark> _secondBookmark = null!;


    [SetUp]
    public void SetUp()
    {
        _publicationLocalId = Guid.NewGuid();
        // The positions stay default-constructed because the ebook and audiobook cases depend only
        // on title, page or time.
        _currentPosition = new EpubPosition();
        _startPosition = new EpubPosition();
        _endPosition = new EpubPosition();
        _publication = new Mock<IPublication>();
        _firstBookmark = new Mock<IBookmark>();
        _secondBookmark = new Mock<IBookmark>();
        _chapters = new List<ChapterBookmark>();
        _ebookChapterService = new Mock<IEbookChapterService>();
        _publicationReadRepository = new Mock<IReadRepository<IPublication>>();
        // Only a lookup with this exact id returns the publication, so each description is built
        // with the same id and sees the Bookmarks set up in its test.
        _publicationReadRepository.Setup(x => x.GetById(_publicationLocalId)).Returns(_publication.Object.Some());
        _fakeRealmConfig = new FakeRealmConfig();
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);
        _container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(_container);
        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_publicationReadRepository.Object);
        _container.RegisterConstant(_ebookChapterService.Object);
    }

    [TearDown]
    public void TearDown()
    {
        // Releases the fake Realm configuration, which SetUp creates again for every test.
        _fakeRealmConfig.Dispose();
    }

    /// <summary>
    /// In the first case a bookmark already has the name "temp 1", so "(2)" is expected to be
    /// appended. The second existing name "temp 1(" is only a prefix of a suffixed name and does
    /// not change that result. In the second case there are no bookmarks, so the plain "title page"
    /// name is expected.
    /// </summary>
    [TestCase("temp", 1, 1, "temp 1(2)")]
    [TestCase("temp", 1, 0, "temp 1")]
    public void UniqueName_For_Ebook_Should_Return_Expected_Value(string title, int currentPage, int allBookmarksWithName, string expectedResult)
    {
        var allBookmarks = new List<IBookmark>();
        // Zero adds nothing and any positive count adds the same two bookmarks, so the count only
        // acts as a flag.
        if (allBookmarksWithName > 0)
        {
            _firstBookmark.Setup(x => x.Name).Returns(Option.Some($"{title} {currentPage}"));
            allBookmarks.Add(_firstBookmark.Object);
            _secondBookmark.Setup(x => x.Name).Returns(Option.Some($"{title} {currentPage}("));
            allBookmarks.Add(_secondBookmark.Object);
        }
        
        _publication.Setup(x => x.Bookmarks).Returns(allBookmarks);

        //Act
        string actual = new EbookBookmarkDescription(_publicationLocalId, title, _currentPosition, 
                currentPage.Some<int>(), _startPosition, _endPosition, Option.None<AudioPosition>())
            .UniqueName();
        
        Assert.AreEqual(expectedResult, actual);

    }

    /// <summary>
    /// The audiobook name is the title, a comma and the time, with "(2)" added when that name is
    /// already taken.
    /// </summary>
    [TestCase("temp", "11:22:33", 0, "temp, 11:22:33")]
    [TestCase("temp", "11:22:33", 1, "temp, 11:22:33(2)")]
    public void UniqueName_For_Audiobook_Should_Return_Expected_Value(string title, string time, int allBookmarksWithName, string expectedResult)
    {
        var allBookmarks = new List<IBookmark>();
        if (allBookmarksWithName > 0)
        {
            _firstBookmark.Setup(x => x.Name).Returns(Option.Some($"{title}, {time}"));
            allBookmarks.Add(_firstBookmark.Object);
            _secondBookmark.Setup(x => x.Name).Returns(Option.Some($"{title}, {time}("));
            allBookmarks.Add(_secondBookmark.Object);
        }

        _publication.Setup(x => x.Bookmarks).Returns(allBookmarks);

        TimeSpan timeSpan = TimeSpan.Parse(time);
        // For 11:22:33, TotalSeconds is 11*3600 + 22*60 + 33 = 40953, and the description must
        // turn this back into "11:22:33".
        AudioPosition position = new AudioPosition(1, (int)timeSpan.TotalSeconds);
        
        //Act
        string actual = new AudioBookmarkDescription(_publicationLocalId, position, title).UniqueName();
        
        Assert.AreEqual(expectedResult, actual);
    }

    /// <summary>
    /// With no page number but an audio position, the ebook description is expected to name the
    /// bookmark by chapter index ("temp 1" for chapter 1) and not by time.
    /// </summary>
    [TestCase("temp", "11:22:33", (short)1, 1, "temp 1(2)")]
    [TestCase("temp", "11:22:33", (short)1, 0, "temp 1")]
    public void UniqueName_For_TTS_Should_Return_Expected_Value(
        string title, 
        string time, 
        short currentChapter, 
        int allBookmarksWithName, 
        string expectedResult)
    {
        var allBookmarks = new List<IBookmark>();
        if (allBookmarksWithName > 0)
        {
            _firstBookmark.Setup(x => x.Name).Returns(Option.Some($"{title} {currentChapter}"));
            allBookmarks.Add(_firstBookmark.Object);
            _secondBookmark.Setup(x => x.Name).Returns(Option.Some($"{title} {currentChapter}("));
            allBookmarks.Add(_secondBookmark.Object);
        }

        _publication.Setup(x => x.Bookmarks).Returns(allBookmarks);
        // GetChapters returns the empty _chapters list for any id, so the description has no
        // chapter entries to draw on.
        _ebookChapterService.Setup(x => x.GetChapters(It.IsAny<Guid>())).Returns(_chapters);
        
        // Only the chapter index shows up in the expected names; offset 2048 plays no visible
        // part.
        var currentPosition = new EpubPosition { chapterIndex = currentChapter, position = 2048 };
        TimeSpan timeSpan = TimeSpan.Parse(time);
        AudioPosition position = new AudioPosition(1, (int)timeSpan.TotalSeconds);
        
        //Act
        string actual = new EbookBookmarkDescription(_publicationLocalId, title, currentPosition,
            Option.None<int>(), _startPosition, _endPosition, position.Some()).UniqueName();
        
        Assert.AreEqual(expectedResult, actual);

    }
}
