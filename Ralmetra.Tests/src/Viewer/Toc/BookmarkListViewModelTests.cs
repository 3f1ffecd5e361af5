/*
 * Tests BookmarkListViewModel against a real in-memory realm and mocked notification, text
 * fragment and dialog services. Setup builds fresh mocks and a fresh realm for each test. The
 * notification tests store a publication in the realm, build the view model, raise a
 * bookmark-created notification through the mocked service and then check the view model's Items.
 * A last test checks that running the selection command publishes on the selection stream.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.TextFragment;
using Ralmetra.Viewer.Toc;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;


namespace Ralmetra.Tests.Viewer.Toc
{
    [TestFixture]
    public class BookmarkListViewModelTests
    {
        /// <summary>
        /// These fields are nullable because Setup assigns them rather than a constructor, which is
        /// why the tests use the null-forgiving operator on them.
        /// </summary>
        IRealmFactory? _realmFactory;
        Mock<IPublicationNotificationService>? _notificationService;
        Mock<ITextFragmentService>? _textFragmentService;
        Mock<INativeDialogService>? _dialogService;
        /// <summary>
        /// Opened in Setup and disposed in TearDown, this is the instance the tests write
        /// publications into.
        /// </summary>
        Realm _realm;
        FakeRealmConfig? _fakeRealmConfig;
        
        private readonly IScheduleProvider _scheduleProvider = ImmediateScheduleProvider.Instance;
        
        [SetUp]
        public void Setup()
        {

            // Sch gets the immediate provider before any view model is built. The notification
            // tests assert right after raising and count on the view model having handled the
            // notification by then.
            Sch.Init(_scheduleProvider);

            _notificationService = new ();
            _textFragmentService = new();
            _dialogService = new();

            _fakeRealmConfig = new FakeRealmConfig();
            // Every test gets a fresh in-memory realm, and TearDown disposes the realm before the
            // config that backs it. The view model gets this factory, so it sees the realm the
            // tests write to.
            _realmFactory = RealmFactory.Create(_fakeRealmConfig);
            _realm = _realmFactory.GetInstance();
        }

        [TearDown]
        public void TearDown()
        {
            _realm.Dispose();
            _fakeRealmConfig?.Dispose();
        }

        [Test]
        public void Constructor_NullsPassed_ThrowsArgumentNullException()
        {
            NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(BookmarkListViewModel));
        }
        
        private BookmarkListViewModel CreateSut()
        { 
            // The id is a fresh Guid on each call and is unrelated to any publication stored in
            // the realm.
            return new (
                id: Guid.NewGuid(),
                _notificationService!.Object,
                _textFragmentService!.Object,
                _realmFactory!,
                _dialogService!.Object);
        }
        
        private static Mock<IEbook> CreateEbook(Mock<IBookmark> bookmark)
        {
            var book = new Mock<IEbook>();
            // Bookmarks returns the given bookmark wrapped as a sequence.
            book.Setup(x => x.Bookmarks).Returns(bookmark.Object.AsEnumerable());
            // The same Guid comes back on every read, so the id passed to the notification matches
            // the stored publication.
            book.Setup(x => x.LocalId).Returns(Guid.NewGuid());
            book.Setup(x => x.IsEbook).Returns(true);
            return book;
        }
        
        [Test]
        public void NotifyPublication_PublicationBookmarkCreated_ShouldHandleEbooks()
        {
            Mock<IEbook> ebook = CreateEbook(new Mock<IBookmark>());
            // The ebook is written before CreateSut, so it is already in the realm when the view
            // model is built.
            _realm.Write(()=>
            {
                _realm.Add(ebook.Object);
            });
            BookmarkListViewModel sut = CreateSut();
            Guid bookmarkFromEbookId = Guid.NewGuid();
            var publicationMock = new Mock<IEbook>();
            publicationMock.SetupGet(x => x.LocalId).Returns(ebook.Object.LocalId);
            publicationMock.SetupGet(x => x.IsEbook).Returns(true);
            var bookmarkMock = new Mock<IBookmark>();
            bookmarkMock.SetupGet(x => x.LocalId).Returns(bookmarkFromEbookId);
            bookmarkMock.SetupGet(x => x.CreatedDate).Returns(DateTimeOffset.UtcNow);
            bookmarkMock.SetupGet(x => x.TextStart).Returns(1234);
            bookmarkMock.SetupGet(x => x.Publication).Returns(publicationMock.Object);
            bookmarkMock.SetupGet(x => x.Name).Returns(Option.None<string>());

            // The notification is raised with the stored ebook's LocalId and a new bookmark id,
            // and Verify then expects exactly that one bookmark in Items.
            _notificationService!.RaisePublicationBookmarkCreated(
                ebook.Object.LocalId,
                bookmarkFromEbookId);
            
            Verify(sut, bookmarkFromEbookId);
        }
        
        [Test]
        public void NotifyPublication_PublicationBookmarkCreated_ShouldHandleAudiobooks()
        {
            // Unlike in the ebook test, the audiobook mock gets no setups and is stored as it is.
            Mock<IAudiobook> audiobook = new Mock<IAudiobook>();
            _realm.Write(()=>
            {
                _realm.Add(audiobook.Object);
            });
            
            BookmarkListViewModel sut = CreateSut();
            
            Guid bookmarkFromAudiobookId = Guid.NewGuid();
            var publicationMock = new Mock<IAudiobook>();
            publicationMock.SetupGet(x => x.LocalId).Returns(audiobook.Object.LocalId);

            var bookmarkMock = new Mock<IBookmark>();
            bookmarkMock.SetupGet(x => x.LocalId).Returns(bookmarkFromAudiobookId);
            bookmarkMock.SetupGet(x => x.CreatedDate).Returns(DateTimeOffset.UtcNow);
            bookmarkMock.SetupGet(x => x.TextStart).Returns(1234);
            bookmarkMock.SetupGet(x => x.Publication).Returns(publicationMock.Object);
            bookmarkMock.SetupGet(x => x.Name).Returns(Option.None<string>());

            // The notification carries whatever LocalId the stored audiobook mock returns, which
            // is the same value the publication mock is set to.
            _notificationService!.RaisePublicationBookmarkCreated(
                audiobook.Object.LocalId,
                bookmarkFromAudiobookId);
            
            Verify(sut, bookmarkFromAudiobookId);
        }
        
        [Test]
        public void BookmarkSelectedCommand_WhenExecuted_ShouldEmitBookmarkChosenEvent()
        {
            var wasPublished = false;
            
            BookmarkListViewModel sut = CreateSut();
            
            // The using declaration disposes the subscription when the test ends, and the flag
            // only records that something was published.
            using var _ = sut.ItemSelectedStream.Subscribe(item => wasPublished = true);
            
            // The item wraps a bare bookmark mock with no setups, because the test only checks
            // that an item is emitted and not which one.
            sut.ItemSelectedCommand.Execute(new BookmarkItemModel(new Mock<IBookmark>().Object));
            
            Assert.IsTrue(wasPublished);
        }

        private static void Verify(BookmarkListViewModel sut, Guid bookmarkId)
        {
            // Count must be exactly 1, so a duplicate or an extra bookmark fails, and Any checks
            // that the one item has the raised id.
            Assert.AreEqual(1, sut.Items.Count());
            Assert.IsTrue(sut.Items.Any(x=> x.LocalId == bookmarkId));
        }
    }
}
