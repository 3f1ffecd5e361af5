/*
 * Tests QuoteListViewModel the same way as the bookmark list. Setup gives each test fresh mocks
 * and an in-memory realm; the test stores an ebook, raises a quote-created notification through
 * the mocked service and checks that Items holds only that quote. Other tests check the
 * constructor null guards and that the selection command publishes on the selection stream.
 * Platform info is mocked to report no supported e-ink.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Common;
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
    public class QuoteListViewModelTests
    {
        IRealmFactory? _realmFactory;
        Mock<IPublicationNotificationService>? _notificationService;
        Mock<ITextFragmentService>? _textFragmentService;
        Mock<INativeDialogService>? _dialogService;
        /// <summary>
        /// This dependency is extra compared with the bookmark list, and Setup makes
        /// IsSupportedEink return false for every test.
        /// </summary>
        Mock<IPlatformInfo>? _platformInfo;
        Realm _realm;
        FakeRealmConfig? _fakeRealmConfig;

        private readonly IScheduleProvider _scheduleProvider = ImmediateScheduleProvider.Instance;

        [SetUp]
        public void Setup()
        {
            // Sch is set before any view model is built. Verify runs right after the notification
            // is raised, so the test counts on immediate handling.
            Sch.Init(_scheduleProvider);

            _notificationService = new ();
            _textFragmentService = new();
            _dialogService = new();
            _platformInfo = new();
            _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);
            _fakeRealmConfig = new FakeRealmConfig();
            // The view model gets the factory of the realm the tests write to.
            _realmFactory = RealmFactory.Create(_fakeRealmConfig);
            _realm = _realmFactory.GetInstance();
        }

        [TearDown]
        public void TearDown()
        {
            // The realm is disposed before the config that backs it.
            _realm.Dispose();
            _fakeRealmConfig?.Dispose();
        }

        [Test]
        public void Constructor_NullsPassed_ThrowsArgumentNullException()
        {
            NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(QuoteListViewModel));
        }

        private QuoteListViewModel CreateSut()
        {
            // platformInfo is passed by name, and the id is a new Guid unrelated to the stored
            // ebook.
            return new(
                id: Guid.NewGuid(),
                _notificationService!.Object,
                _textFragmentService!.Object,
                _realmFactory!,
                _dialogService!.Object,
                platformInfo: _platformInfo!.Object
            );
        }
        
        private static Mock<IEbook> CreateEbook(Mock<IQuote> quote)
        {
            var book = new Mock<IEbook>();
            book.Setup(x => x.Quotes).Returns(quote.Object.AsEnumerable());
            // The same Guid comes back on every read, so the id passed to the notification matches
            // the stored publication.
            book.Setup(x => x.LocalId).Returns(Guid.NewGuid());
            book.Setup(x => x.IsEbook).Returns(true);
            return book;
        }
        
        [Test]
        public void NotifyPublication_PublicationQuoteCreated_ShouldHandleEbooks()
        {
            Mock<IEbook> ebook = CreateEbook(new Mock<IQuote>());
            // The ebook is stored before CreateSut, so it already exists when the view model is
            // built.
            _realm.Write(()=>
            {
                _realm.Add(ebook.Object);
            });

            var sut = CreateSut();

            Guid quoteFromEbookId = Guid.NewGuid();
            var publicationMock = new Mock<IEbook>();
            publicationMock.SetupGet(x => x.LocalId).Returns(ebook.Object.LocalId);
            publicationMock.SetupGet(x => x.IsEbook).Returns(true);
            var quoteMock = new Mock<IQuote>();
            quoteMock.SetupGet(x => x.LocalId).Returns(quoteFromEbookId);
            quoteMock.SetupGet(x => x.CreatedDate).Returns(DateTimeOffset.UtcNow);
            quoteMock.SetupGet(x => x.TextStart).Returns(1234);
            // TextEnd 1500 after TextStart 1234 gives the quote a span of 266, which a bookmark
            // does not have.
            quoteMock.SetupGet(x => x.TextEnd).Returns(1500);
            quoteMock.SetupGet(x => x.Publication).Returns(publicationMock.Object);
            quoteMock.SetupGet(x => x.Name).Returns(Option.None<string>());

            // The notification is raised with the stored ebook's LocalId and a fresh quote id,
            // which Verify then looks for.
            _notificationService!.RaisePublicationQuoteCreated(
                ebook.Object.LocalId,
                quoteFromEbookId);

            Verify(sut, quoteFromEbookId);
        }
        
        [Test]
        public void QuoteSelectedCommand_WhenChosen_ShouldEmitQuoteEvent()
        {
            var wasPublished = false;
            var sut = CreateSut();

            // The using declaration disposes the subscription at the end of the test.
            using var _ = sut.ItemSelectedStream.Subscribe(item => wasPublished = true);

            // A bare quote mock is enough, because only the fact of publishing is checked.
            sut.ItemSelectedCommand.Execute(new QuoteItemModel(new Mock<IQuote>().Object));

            Assert.IsTrue(wasPublished);
        }

        private static void Verify(QuoteListViewModel sut, Guid quoteId)
        {
            // Items must hold exactly one item, and that item must carry the raised quote id.
            Assert.AreEqual(1, sut.Items.Count());
            Assert.IsTrue(sut.Items.Any(x => x.LocalId == quoteId));
        }
    }
}
