/*
 * Tests TextFragmentService's bookmark range check and the argument guards of its bookmark and
 * quote operations. SetUp registers Moq mocks for the fragment write repository, the sync and
 * notification controllers, the publication repository, the chapter service and platform info in a
 * DryIoc container. It also registers a Realm factory over a fake config, then passes the
 * container to IoCContainer.ConfigureContainer and opens a Realm instance. A shared ebook bookmark
 * description spans chapter 0 position 20 to chapter 2 position 30. The null-argument tests use
 * TextFragmentService.Instance, while the negative-offset tests build a service with
 * TextFragmentService.Create over this container.
 */
using System;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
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
using Newtonsoft.Json;
using NUnit.Framework;
using Realms;
using Optional;
using Optional.Collections;
using Color = Microsoft.Maui.Graphics.Color;
using Ralmetra.Mobile.Common;

namespace Ralmetra.Tests.TextFragment;

[TestFixture]
public class TextFragmentServiceTests
{
    private IContainer _container = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;
    private Realm _realm = null!;
    private IRealmFactory _realmFactory = null!;
    private Mock<ITextFragmentWriteRepository> _textFragmentWriteRepository = null!;
    private Mock<ISyncRequestController> _syncRequestController = null!;
    private Mock<IPublicationNotificationController> _notificationController = null!;
    private Mock<IReadRepository<IPublication>> _publicationReadRepository = null!;
    private Mock<IEbookChapterService> _ebookChapterService = null!;
    private Mock<IPlatformInfo> _platformInfo = null!;

    private Guid _localId;
    private EbookBookmarkDescription _ebookBookmarkDescription = null!;

    [SetUp]
    public void SetUp()
    {
        _container = new DryIocAdapter();
        _textFragmentWriteRepository = new Mock<ITextFragmentWriteRepository>();
        _textFragmentWriteRepository.SetupAllProperties();

        _syncRequestController = new Mock<ISyncRequestController>();
        _syncRequestController.SetupAllProperties();
            
        _notificationController = new Mock<IPublicationNotificationController>();
        _notificationController.SetupAllProperties();
            
        _publicationReadRepository = new Mock<IReadRepository<IPublication>>();
        _publicationReadRepository.SetupAllProperties();
            
        _ebookChapterService = new Mock<IEbookChapterService>();
        _ebookChapterService.SetupAllProperties();
        _platformInfo = new Mock<IPlatformInfo>();
        // E-ink support is reported as off, while the other mocks get only SetupAllProperties.
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);
        
        _fakeRealmConfig = new FakeRealmConfig();
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);
            
        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_textFragmentWriteRepository.Object);
        _container.RegisterConstant(_syncRequestController.Object);
        _container.RegisterConstant(_notificationController.Object);
        _container.RegisterConstant(_publicationReadRepository.Object);
        _container.RegisterConstant(_ebookChapterService.Object);
        _container.RegisterConstant(_platformInfo.Object);
        IoCContainer.ConfigureContainer(_container);
        
        // This Realm is disposed in TearDown before the config that backs it.
        _realm = _realmFactory.GetInstance();

        _localId = Guid.NewGuid();

        // The title is empty, the page is 1 and the current position equals the start. The range
        // therefore runs from chapter 0 offset 20 through chapter 2 offset 30. The constants can
        // be used here before their declaration because they are compile-time values.
        _ebookBookmarkDescription = new EbookBookmarkDescription(
            _localId,
            "",
            new EpubPosition { chapterIndex = StartChapter, position = StartPositionInChapter },
            1.Some(),
            new EpubPosition { chapterIndex = StartChapter, position = StartPositionInChapter },
            new EpubPosition { chapterIndex = EndChapter, position = EndPositionInChapter },
            Option.None<AudioPosition>());
    }

    [TearDown]
    public void TearDown()
    {
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }
        
    /// <summary>
    /// These are the bounds of the shared range, and the test cases step one position past each of
    /// them.
    /// </summary>
    private const short StartChapter = 0;
    private const int StartPositionInChapter = 20;
    private const short EndChapter = 2;
    private const int EndPositionInChapter = 30;

    /// <summary>
    /// Both bounds are inclusive: start, start+1 and end are in range, while start-1 and end+1 are
    /// not. Every case with isRemoved true expects false, so a removed bookmark never counts as
    /// being in range.
    /// </summary>
    [TestCase(StartChapter, StartPositionInChapter + 1, false, true)]
    [TestCase(StartChapter, StartPositionInChapter, false, true)]
    [TestCase(EndChapter, EndPositionInChapter, false, true)]
    [TestCase(StartChapter, StartPositionInChapter - 1, false, false)]
    [TestCase(EndChapter, EndPositionInChapter + 1, false, false)]
    [TestCase(StartChapter, StartPositionInChapter + 1, true, false)]
    [TestCase(StartChapter, StartPositionInChapter, true, false)]
    [TestCase(EndChapter, EndPositionInChapter, true, false)]
    [TestCase(StartChapter, StartPositionInChapter - 1, true, false)]
    [TestCase(EndChapter, EndPositionInChapter + 1, true, false)]
    public void IsAnyBookmarkInRange_Should_Return_True_When_Bookmark_Is_In_Range(
        short chapterIndex,
        int chapterPosition,
        bool isRemoved,
        bool expectedResult
    )
    {
        Mock<IBookmark> bookmark = new Mock<IBookmark>();
        // TextStart holds the chapter index and in-chapter position packed by encodeLastPos, the
        // same encoding as the range bounds.
        bookmark.Setup(b => b.TextStart).Returns(EpubPosition.encodeLastPos(chapterIndex, chapterPosition));
        bookmark.Setup(b => b.IsRemoved).Returns(isRemoved);

        Mock<IPublication> publication = new Mock<IPublication>();
        publication.SetupAllProperties();
        // The publication holds exactly this one bookmark, and its LocalId matches the
        // description's id.
        publication.Setup(p => p.Bookmarks).Returns(bookmark.Object.AsEnumerable());
        publication.Setup(p => p.LocalId).Returns(_localId);

        Assert.AreEqual(
            TextFragmentService.IsAnyBookmarkInRange(publication.Object, _ebookBookmarkDescription),
            expectedResult
        );
    }

    [Test]
    public void IsAnyBookmarkInRange_Should_Throw_ArgumentNullException_When_Publication_Is_Null()
    {
        Assert.Throws<ArgumentNullException>(() =>
            TextFragmentService.IsAnyBookmarkInRange(null!, _ebookBookmarkDescription)
        );
    }

    [Test]
    public void IsAnyBookmarkInRange_Should_Throw_ArgumentNullException_When_BookmarkDescription_Is_Null()
    {
        // A bare mock is enough here because only the null description is being tested.
        Mock<IPublication> publication = new Mock<IPublication>();
        
        Assert.Throws<ArgumentNullException>(() =>
            TextFragmentService.IsAnyBookmarkInRange(publication.Object, null!)
        );
    }
    
    [Test]
    public void ToggleBookmark_Should_Throw_ArgumentNullException_When_BookmarkDescription_Is_Null()
    {
        // These guards are called on the shared Instance and not on a service built from this
        // container.
        Assert.Throws<ArgumentNullException>(() => 
            TextFragmentService.Instance.ToggleBookmark(null!));
    }

    [Test]
    public void AddQuote_Should_Throw_ArgumentNullException_When_QuoteDescription_Is_Null()
    {
        Assert.Throws<ArgumentNullException>(() => 
            TextFragmentService.Instance.AddQuote(null!));
    }

    /// <summary>
    /// A quote with offset -1 is expected to be rejected with Option.None in place of a new id.
    /// </summary>
    [Test]
    public void AddQuote_ReturnsNone_WhenOffsetIsLessThanZero()
    {
        // Arrange
        var quoteDescription = new QuoteDescription(_localId, 0, -1, "Test");

        // Act
        var result = TextFragmentService.Create(_container).AddQuote(quoteDescription);

        // Assert
        Assert.AreEqual(Optional.Option.None<Guid>(), result);
    }

    [Test]
    public void ReplaceQuote_ThrowsArgumentNullException_WhenQuoteDescriptionIsNull()
    {
        // Act & Assert
        Assert.Throws<ArgumentNullException>(() => TextFragmentService.Instance.ReplaceQuote(null!));
    }

    /// <summary>
    /// ReplaceQuote gets the same negative offset plus two new Guid options and a null fifth
    /// argument, and must return false.
    /// </summary>
    [Test]
    public void ReplaceQuote_ReturnsFalse_WhenOffsetIsLessThanZero()
    {
        // Arrange
        var quoteDescription = new QuoteDescription(_localId, 0, -1, "Test", null!, Guid.NewGuid().Some(), Guid.NewGuid().Some());

        // Act
        var result = TextFragmentService.Create(_container).ReplaceQuote(quoteDescription);

        // Assert
        Assert.AreEqual(false, result);
    }
}
