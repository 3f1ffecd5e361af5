/*
 * NUnit tests for AudioBookmarksViewModel. Each test runs against a DryIoc container holding
 * strict Moq mocks of the notification, text fragment, realm factory and dialog services, with a
 * Realm opened from a fake config. SetUp rebuilds all of this before every test and makes the
 * container global. TearDown disposes it afterwards. The tests cover null guards, the initial
 * Bookmarks value, removing a fragment before any bookmarks are loaded, and the selection event
 * published through EventsHub.
 */
using Ralmetra.Api.Model;
using Ralmetra.Api.Response;
using Ralmetra.Core.Utils.Client.Tests;
using Ralmetra.Dialogs;
using Ralmetra.Events.Player;
using Ralmetra.Events.Reader;
using Ralmetra.Events.UI;
using Ralmetra.Mobile.Common.Database.Models;
using Ralmetra.Mobile.Common.Events.AnalyticsEvents;
using Ralmetra.Mobile.Db.Common.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Player.Toc;
using Ralmetra.TextFragment;
using Ralmetra.Viewer.Toc;
using Moq;
using NUnit.Framework;
using Realms;
using System.Reactive.Concurrency;

namespace Ralmetra.Tests.Player.ToC
{
    using Ralmetra.Core.Utils.Client;
    using Ralmetra.Core.Utils.Client.Extensions;
    using Ralmetra.Mobile.Db.Common.Models;
    using Ralmetra.Player.Events;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    [TestFixture]
    public class AudioBookmarksViewModelTests
    {
        public AudioBookmarksViewModelTests()
        {
            
        }
        
        [SetUp]
        public void SetUp()
        {
            _scheduleProvider.Init();

            // Strict mocks throw on any call that has no setup, so an unexpected service call from
            // the view model fails the test.
            _notificationService = new Mock<IPublicationNotificationService>(MockBehavior.Strict);
            _textFragmentService = new Mock<ITextFragmentService>(MockBehavior.Strict);
            _realmFactory = new Mock<IRealmFactory>(MockBehavior.Strict);
            _dialogService = new Mock<INativeDialogService>(MockBehavior.Strict);
            _container = new DryIocAdapter();
            // The mocks are registered as constants so the view model resolves these exact
            // instances, which later Verify calls inspect.
            _container.RegisterConstant(_notificationService.Object);
            _container.RegisterConstant(_textFragmentService.Object);
            _container.RegisterConstant(_realmFactory.Object);
            _container.RegisterConstant(_dialogService.Object);

            _fakeRealmConfig = new FakeRealmConfig();
            // A real Realm instance over the fake config. It is kept only for disposal and is not
            // registered in the container, where the realm factory mock stands instead.
            _realm = RealmFactory.Create(_fakeRealmConfig).GetInstance();
            // The global container is configured only after every registration above is in place.
            IoCContainer.ConfigureContainer(_container);
        }

        [TearDown]
        public void TearDown()
        {
            // The container goes first, then the realm, then the fake config that backs it.
            _container.Dispose();
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        [Test]
        public void AudioBookmarksViewModel_ChecksNulls_ThrowsArgumentNullExceptionWhenNullPassed()
        {
            // Reflection-based checks that each constructor and public method rejects null
            // arguments.
            NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(AudioBookmarksViewModel));
            NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(AudioBookmarksViewModel));
        }
        
        [Test]
        public void Bookmarks_LoadBookmarksMethodWasNotExecuted_BookmarksListReturnsNull()
        {
            using var sut = new AudioBookmarksViewModel(_container);
            // Constructing the view model alone leaves Bookmarks unset until bookmarks are loaded.
            Assert.IsNull(sut.Bookmarks);
        }

        [Test]
        public void RemoveTextFragment_MethodCalledAndLoadBookmarksWasNotCalledBefore_AudiobookIdIsEmptyNothingHappens()
        {
            using var sut = new AudioBookmarksViewModel(_container);

            // With no setups, any member the command reads on this strict mock throws.
            var bookmark = new Mock<IAudioBookmarkModel>(MockBehavior.Strict);
            sut.RemoveTextFragmentCommand.Execute(bookmark.Object);

            Assert.Multiple(() =>
            {
                // With no audiobook loaded, the command must neither remove a fragment nor publish
                // a notification.
                _textFragmentService.Verify(x => x.RemoveTextFragmentAsync(It.IsAny<Guid>(), It.IsAny<Guid>(), It.IsAny<TextFragmentOriginType>()), Times.Never);
                _notificationService.Verify(x => x.PublishNotificationForPublication(It.IsAny<Guid>(), It.IsAny<object>()), Times.Never);
            });
        }

        [Test]
        public void ItemSelectedCommand_CommandExecuted_EventFired()
        {
            var localId = Guid.NewGuid();
            var publicationLocalId = Guid.NewGuid();
            AudioBookmarkEvents.BookmarkSelected bookmarkSelectedEvent = null;
            // The subscription sits in a SerialDisposable so the using declaration disposes it at
            // test end. The immediate scheduler runs the handler synchronously inside Execute, so
            // the asserts can read the event straight away.
            using var subscription = new SerialDisposable
            {
                Disposable = EventsHub
                    .EventsStream<AudioBookmarkEvents.BookmarkSelected>()
                    .ObserveOn(_scheduleProvider.Immediate)
                    .SubscribeOn(_scheduleProvider.Immediate)
                    .Subscribe(ev => { bookmarkSelectedEvent = ev; })
            };

            var bookmark = new Mock<IAudioBookmarkModel>(MockBehavior.Strict);
            // The event is expected to carry these two ids as BookmarkId and PublicationId.
            bookmark.Setup(x => x.LocalId).Returns(localId);
            bookmark.Setup(x => x.PublicationLocalId).Returns(publicationLocalId);

            using var sut = new AudioBookmarksViewModel(_container);
            sut.ItemSelectedCommand.Execute(bookmark.Object);

            Assert.Multiple(() =>
            {
                // If no event arrived, bookmarkSelectedEvent is still null and this line throws
                // instead of failing an equality check.
                Assert.AreEqual(localId, bookmarkSelectedEvent.BookmarkId);
                Assert.AreEqual(publicationLocalId, bookmarkSelectedEvent.PublicationId);
            });
        }

        /// <summary>
        /// Builds a strict, non-TTS audiobook mock whose Bookmarks holds the given bookmark.
        /// </summary>
        private static Mock<IAudiobook> CreateAudiobook(Mock<IBookmark> bookmark)
        {
            var audiobook = new Mock<IAudiobook>(MockBehavior.Strict);
            audiobook.Setup(x => x.Bookmarks).Returns(bookmark.Object.AsEnumerable());
            // Passing Guid.NewGuid as a method group makes Moq call it on each read, so every
            // access to LocalId returns a different Guid.
            audiobook.Setup(x => x.LocalId).Returns(Guid.NewGuid);
            audiobook.Setup(x => x.IsTts).Returns(false);
            return audiobook;
        }
        /// <summary>
        /// Same as CreateAudiobook but for an ebook, with no IsTts setup.
        /// </summary>
        private static Mock<IEbook> CreateEbook(Mock<IBookmark> bookmark)
        {
            var audiobook = new Mock<IEbook>(MockBehavior.Strict);
            audiobook.Setup(x => x.Bookmarks).Returns(bookmark.Object.AsEnumerable());
            audiobook.Setup(x => x.LocalId).Returns(Guid.NewGuid);
            return audiobook;
        }

        /// <summary>
        /// Replaced in every SetUp, so verifications only see calls made during the current test.
        /// </summary>
        private Mock<IPublicationNotificationService>? _notificationService;
        private Mock<ITextFragmentService>? _textFragmentService;
        private Mock<IRealmFactory>? _realmFactory;
        private Mock<INativeDialogService>? _dialogService;
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;
        private Ralmetra.Mobile.IoC.IContainer _container;
        /// <summary>
        /// A single shared immediate provider, initialised at the start of each SetUp.
        /// </summary>
        private readonly IScheduleProvider _scheduleProvider = ImmediateScheduleProvider.Instance;
    }
}
