/*
 * NUnit fixture that checks how SearchDetailsViewModel pages and retries search results, using Moq
 * fakes. Each test builds the view model from _container and stubs either
 * ISearchService.LoadMoreRemote or the local publication services. It then calls Search with a
 * see-more item and advances the shared test schedule by _searchRequestTimeInterval, so the
 * scheduled search finishes before commands and Items are inspected. Remote results use Optional's
 * Option<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>: Some carries result items and
 * None carries an error item. TearDown disposes the container, realm and fake realm config after
 * every test.
 */
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Search;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.Search;
using Ralmetra.Search.Items;
using Ralmetra.Shelf.Publication;
using Moq;
using Optional;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralmetra.Mobile.IoC.DryIoc;
using NUnit.Framework;
using Realms;

namespace Ralmetra.Tests.Search
{
    [TestFixture]
    public class SearchDetailsViewModelTests
    {
        /// <summary>
        /// Container handed to every SearchDetailsViewModel constructor; it is disposed in
        /// TearDown.
        /// </summary>
        private IContainer _container;
        private FakeRealmConfig _fakeRealmConfig;
        private Realm _realm;
        /// <summary>
        /// One second expressed in ticks: 1 s × 10,000,000 ticks per second = 10,000,000.
        /// </summary>
        private readonly long _realmInitTimeInterval = TimeSpan.FromSeconds(1).Ticks;
        /// <summary>
        /// Virtual time advanced after each Search, LoadMore or Retry call: 10 s × 10,000,000 =
        /// 100,000,000 ticks. Work the view model schedules inside this span runs before the
        /// assertions that follow.
        /// </summary>
        private readonly long _searchRequestTimeInterval = TimeSpan.FromSeconds(10).Ticks;
        /// <summary>
        /// A single shared instance, so its virtual clock keeps moving forward across tests instead
        /// of starting again for each one.
        /// </summary>
        private readonly TestScheduleProvider _schedule = TestScheduleProvider.Instance;
        /// <summary>
        /// Stubs differ per test: LoadMoreRemote returns Some(items), returns None(error item) or
        /// throws, depending on the scenario.
        /// </summary>
        private Mock<ISearchService> _searchService;
        private Mock<IAudioDownloadService> _audioDownloadService;
        private Mock<ICoverDownloadService> _coverDownloadService;
        private Mock<IMainScreenTabsController> _mainScreenTabsController;
        private Mock<IPublicationDownloadService> _publicationDownloadService;
        private Mock<IPublicationOpenHandler> _publicationOpenHandler;
        private Mock<IRemoveFileWorkflow> _removeFileWorkflow;
        private Mock<IPublicationNotificationService> _publicationNotificationService;
        private Mock<IUserManager> _userManager;
        private Mock<IPublicationAvailabilityService> _publicationAvailabilityService;
        private Mock<IPublicationModelFactory> _publicationModelFactory;
        private Mock<IRevertActionHandler> _revertActionHandler;
        private Mock<IRalmetraDialogService> _ralmetraDialogService;
        private Mock<IRealmFactory> _realmFactory;
        private Mock<IPublicationRepository> _publicationRepository;
        private Mock<IRecentSearchPhraseRepository> _recentSearchPhraseRepository;
        private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
        private Mock<IUnlimitedInfo> _unlimitedInfo;

        /// <summary>
        /// Runs after every test. If any of these fields is null, the matching line throws
        /// NullReferenceException and the disposals after it are skipped.
        /// </summary>
        [TearDown]
        public void TearDown()
        {
            _container.Dispose();
            // The realm instance is closed before the fake realm config is disposed.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        [Test]
        public void LoadMoreCommand_WhenItemIsNotSet_CannotBeExecuted()
        {
            bool canExecute;

            // The using block disposes the view model before TearDown disposes the container it
            // was built from.
            using (var sut = new SearchDetailsViewModel(_container))
            {
                canExecute = sut.LoadMoreCommand.CanExecute(null);
                // Assert.Multiple reports every failed check together instead of stopping at the
                // first one.
                Assert.Multiple(() =>
                {
                    Assert.IsFalse(canExecute);
                    // With no Search call, Item stays an empty option and LoadMore is expected to
                    // stay disabled.
                    Assert.IsFalse(sut.Item.HasValue);
                });
            }
        }

        [Test]
        public void LoadMoreCommand_WhenSearchResultRemoteErrorItemIsVisible_CannotBeExecuted()
        {
            bool canExecute;
            var errorItem = CreateRemoteErrorItem();
            // LoadMoreRemote succeeds (Some), but the only item it returns is an error item. The
            // test expects the view model to show that item and still refuse further loading.
            _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.FromResult(Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(new[] { errorItem.Object })));
            using (var sut = new SearchDetailsViewModel(_container))
            {
                // The 123 is the total result count reported by the see-more item. It has no
                // effect here, because the test expects the visible error item alone to disable
                // LoadMore.
                var remoteItem = CreateSeeMoreRemoteItem("search text", 123);
                sut.Search(remoteItem.Object);
                
                // Without advancing the schedule, the search would still be pending and Items
                // would be empty when checked.
                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                canExecute = sut.LoadMoreCommand.CanExecute(null);
                Assert.Multiple(() =>
                {
                    Assert.IsFalse(canExecute);
                    Assert.IsTrue(sut.Items.Any(item => item is ISearchResultRemoteErrorItem));
                });
            }
        }

        [Test]
        public void LoadMoreCommand_WhenRemoteItemsAreAvailable_CanBeExecuted()
        {
            bool canExecute;
            // Each enumeration of this lazy Select builds 20 new strict ISearchItem mocks with no
            // setups. Any member the view model reads on them would throw.
            _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.FromResult(Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(Enumerable.Range(0,20).Select(_ => CreateSearchItem().Object))));
            using (var sut = new SearchDetailsViewModel(_container))
            {
                // The reported total of 100 exceeds the 20 items returned, and the test expects
                // LoadMore to be enabled in that case.
                var remoteItem = CreateSeeMoreRemoteItem("search text", 100);
                sut.Search(remoteItem.Object);

                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                canExecute = sut.LoadMoreCommand.CanExecute(null);
                Assert.Multiple(() =>
                {
                    Assert.IsTrue(canExecute);
                    Assert.AreEqual(20, sut.Items.Count);
                    Assert.IsFalse(sut.Items.Any(item => item is ISearchResultRemoteErrorItem));
                });
            }
        }

        [Test]
        public void LoadMoreCommand_WhenExceptionOccursDuringFetchingResults_DoesNotChangeItems()
        {
            // Every LoadMoreRemote call throws, both during Search and during LoadMore. The test
            // passes only if neither exception escapes the view model.
            _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                .Throws<Exception>();
            using (var sut = new SearchDetailsViewModel(_container))
            {
                // Snapshots taken before Search, after Search and after LoadMore. The test expects
                // Items to stay empty (count 0) at all three points.
                var initialItems = sut.Items.ToList();
                var remoteItem = CreateSeeMoreRemoteItem("search text", 123);
                sut.Search(remoteItem.Object);

                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);
                var afterSearchItems = sut.Items.ToList();
                // No schedule advance follows, so Items is read right after Execute returns.
                sut.LoadMoreCommand.Execute(null);
                var afterLoadMoreItems = sut.Items.ToList();

                Assert.Multiple(() =>
                {
                    Assert.IsTrue(initialItems.Count == 0);
                    Assert.IsTrue(afterSearchItems.Count == 0);
                    Assert.IsTrue(afterLoadMoreItems.Count == 0);
                });
            }
        }

        [Test]
        public void LoadMoreCommand_WhenRemoteErrorOccursDuringFetchingResults_RetryItemIsAppended()
        {
            _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.FromResult(Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(Enumerable.Range(0,20).Select(_ => CreateSearchItem().Object))));
            using (var sut = new SearchDetailsViewModel(_container))
            {
                var remoteItem = CreateSeeMoreRemoteItem("search text", 100);
                sut.Search(remoteItem.Object);
                
                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                var afterSearchItems = sut.Items.ToList();
                // A second Setup with the same matchers takes precedence over the first. From here
                // on, LoadMoreRemote returns None carrying an error item.
                _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                    .Returns(Task.FromResult(Option.None<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(CreateRemoteErrorItem().Object)));
                sut.LoadMoreCommand.Execute(null);
                
                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                var afterLoadMoreItems = sut.Items.ToList();

                Assert.Multiple(() =>
                {
                    Assert.AreEqual(20, afterSearchItems.Count);
                    // The 20 items from the first search stay in place, and the error item is
                    // appended after them: 20 + 1 = 21.
                    Assert.AreEqual(21, afterLoadMoreItems.Count);
                    Assert.IsTrue(afterLoadMoreItems.Any(item => item is ISearchResultRemoteErrorItem));
                });
            }
        }

        [Test]
        public void RetryCommand_WhenMoreRemoteResultsAreAvailable_CanBeExecuted()
        {
            bool canExecute;
            _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.FromResult(Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(Enumerable.Range(0,20).Select(_ => CreateSearchItem().Object))));
            using (var sut = new SearchDetailsViewModel(_container))
            {
                var remoteItem = CreateSeeMoreRemoteItem("search text", 100);
                sut.Search(remoteItem.Object);

                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                // Switching the stub to a failure makes LoadMore end with an error item, which is
                // the state RetryCommand is tested in.
                _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                    .Returns(Task.FromResult(Option.None<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(CreateRemoteErrorItem().Object)));
                sut.LoadMoreCommand.Execute(null);

                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                // The reported total of 100 is above the 20 items loaded, so the test expects
                // Retry to be available while the error item is shown.
                canExecute = sut.RetryCommand.CanExecute(null);
                Assert.Multiple(() =>
                {
                    Assert.AreEqual(21, sut.Items.Count);
                    Assert.IsTrue(sut.Items.Any(item => item is ISearchResultRemoteErrorItem));
                    Assert.IsTrue(canExecute);
                });
            }
        }

        [Test]
        public void RetryCommand_WhenMoreRemoteResultsAreNotAvailable_CannotBeExecuted()
        {
            bool canExecute;
            _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.FromResult(Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(Enumerable.Range(0,20).Select(_ => CreateSearchItem().Object))));
            using (var sut = new SearchDetailsViewModel(_container))
            {
                // Reported count 20 equals the 20 items returned, so the test expects no further
                // remote results and Retry disabled.
                var remoteItem = CreateSeeMoreRemoteItem("search text", 20);
                sut.Search(remoteItem.Object);

                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                canExecute = sut.RetryCommand.CanExecute(null);
                Assert.Multiple(() =>
                {
                    Assert.AreEqual(20, sut.Items.Count);
                    Assert.IsFalse(canExecute);
                });
            }
        }

        [Test]
        public void RetryCommand_LoadsMoreRemoteItems()
        {
            // The first search fails straight away, so the list after Search is expected to hold
            // the error item.
            _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.FromResult(Option.None<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(CreateRemoteErrorItem().Object)));
            using (var sut = new SearchDetailsViewModel(_container))
            {
                var remoteItem = CreateSeeMoreRemoteItem("search text", 100);
                sut.Search(remoteItem.Object);

                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                var itemsAfterSearch = sut.Items.ToList();
                
                // The stub now succeeds with 20 remote book items. Retry should remove the error
                // item and add these 20 items.
                _searchService.Setup(x => x.LoadMoreRemote(It.IsAny<Option<ISearchResultSeeMoreItem>>(), It.IsAny<string>(), It.IsAny<int>()))
                    .Returns(Task.FromResult(Option.Some<IEnumerable<ISearchItem>, ISearchResultRemoteErrorItem>(Enumerable.Range(0,20).Select(_ => CreateSearchResultRemoteBookItem().Object))));

                sut.RetryCommand.Execute(null);

                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                Assert.Multiple(() =>
                {
                    Assert.IsTrue(itemsAfterSearch.Any(item => item is ISearchResultRemoteErrorItem));
                    Assert.IsFalse(sut.Items.Any(item => item is ISearchResultRemoteErrorItem));
                    // Only ISearchResultRemoteBookItem entries are counted, so this checks how
                    // many results arrived without depending on the total item count.
                    Assert.AreEqual(20, sut.Items.Count(item => item is ISearchResultRemoteBookItem));
                });
            }
        }

        [Test]
        public void Search_WhenCalledWithLocalItem_ListsLocalBooksForGivenSearchText()
        {
            // ToList fixes the 123 publication mocks once, so the availability stub always returns
            // the same list.
            var publications = Enumerable.Range(0, 123).Select(_ => CreatePublication().Object).ToList();
            // This lazy projection yields one fresh strict IPublicationModel mock per publication
            // each time it is enumerated: 123 models from 123 publications.
            IEnumerable<IPublicationModel> publicationModels = publications.Select(_ => CreatePublicationModel().Object);
            _publicationAvailabilityService.Setup(x => x.AvailablePublications(It.IsAny<IPublicationRepository>())).Returns(publications);
            _publicationModelFactory.Setup(x => x.BuildFromPublications(It.IsAny<IEnumerable<IPublication>>(), It.IsAny<bool>()))
                .Returns(publicationModels);

            using (var sut = new SearchDetailsViewModel(_container))
            {
                var localItem = CreateSeeMoreLocalItem("search text");
                // A local see-more item takes the local path, which uses the availability service
                // and model factory rather than ISearchService.
                sut.Search(localItem.Object);
                
                _schedule.Schedule.AdvanceBy(_searchRequestTimeInterval);

                Assert.Multiple(() =>
                {
                    // Each of the 123 models is expected to appear as an
                    // ISearchResultLocalBookItem.
                    Assert.AreEqual(123, sut.Items.Count(x => x is ISearchResultLocalBookItem));
                    // Times.Once checks that one Search call queries available publications
                    // exactly once and builds the models exactly once.
                    _publicationAvailabilityService.Verify(x => x.AvailablePublications(It.IsAny<IPublicationRepository>()), Times.Once);
                    _publicationModelFactory.Verify(x => x.BuildFromPublications(It.IsAny<IEnumerable<IPublication>>(), It.IsAny<bool>()), Times.Once);
                });
            }
        }

        [Test]
        public void VerifySearchDetailsViewModelCtorNullGuards()
        {
            // Applies the shared null-guard assertion helper to every constructor of
            // SearchDetailsViewModel.
            NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(SearchDetailsViewModel));
        }

        /// <summary>
        /// A strict mock with no setups, so the view model must not call any member on it or Moq
        /// throws MockException.
        /// </summary>
        private static Mock<ISearchItem> CreateSearchItem() => new Mock<ISearchItem>(MockBehavior.Strict);

        private static Mock<ISearchResultRemoteBookItem> CreateSearchResultRemoteBookItem() => new Mock<ISearchResultRemoteBookItem>(MockBehavior.Strict);

        /// <summary>
        /// Strict mock of a local see-more item. Only SearchText and Header are set up, both
        /// returning the same text, so any other member the view model reads throws.
        /// </summary>
        private static Mock<ISearchResultSeeMoreLocalItem> CreateSeeMoreLocalItem(string searchText)
        {
            var moq = new Mock<ISearchResultSeeMoreLocalItem>(MockBehavior.Strict);
            moq.SetupGet(x => x.SearchText).Returns(searchText);
            moq.SetupGet(x => x.Header).Returns(searchText);
            return moq;
        }
        /// <summary>
        /// Strict mock of a remote see-more item. Count is the total result count that the tests
        /// compare with the number of loaded items to decide whether LoadMore and Retry are
        /// enabled.
        /// </summary>
        private static Mock<ISearchResultSeeMoreRemoteItem> CreateSeeMoreRemoteItem(string searchText, int count)
        {
            var moq = new Mock<ISearchResultSeeMoreRemoteItem>(MockBehavior.Strict);
            moq.SetupGet(x => x.SearchText).Returns(searchText);
            moq.SetupGet(x => x.Header).Returns(searchText);
            moq.SetupGet(x => x.Count).Returns(count);
            return moq;
        }

        /// <summary>
        /// A strict error item with no setups, so it can be placed in Items or carried by
        /// Option.None without any member being configured.
        /// </summary>
        private static Mock<ISearchResultRemoteErrorItem> CreateRemoteErrorItem() => new Mock<ISearchResultRemoteErrorItem>(MockBehavior.Strict);

        /// <summary>
        /// Strict publication mock that returns fixed Author and Title values and IsAudio false.
        /// Any other member read on it throws.
        /// </summary>
        private static Mock<IPublication> CreatePublication()
        {
            var moq = new Mock<IPublication>(MockBehavior.Strict);
            moq.SetupGet(x => x.Author).Returns("Author");
            moq.SetupGet(x => x.Title).Returns("Title");
            moq.SetupGet(x => x.IsAudio).Returns(false);
            return moq;
        }

        private static Mock<IPublicationModel> CreatePublicationModel() => new Mock<IPublicationModel>(MockBehavior.Strict);

        /// <summary>
        /// Shortcuts that return each mock's Object, the instance a consumer would receive instead
        /// of the Mock wrapper.
        /// </summary>
        private ISearchService SearchService => _searchService.Object;
        private IAudioDownloadService AudioDownloadService => _audioDownloadService.Object;
        private ICoverDownloadService CoverDownloadService => _coverDownloadService.Object;
        private IMainScreenTabsController MainScreenTabsController => _mainScreenTabsController.Object;
        private IPublicationDownloadService PublicationDownloadService => _publicationDownloadService.Object;
        private IPublicationOpenHandler PublicationOpenHandler => _publicationOpenHandler.Object;
        private IRemoveFileWorkflow RemoveFileWorkflow => _removeFileWorkflow.Object;
        private IPublicationNotificationService PublicationNotificationService => _publicationNotificationService.Object;
        private IUserManager UserManager => _userManager.Object;
        private IPublicationAvailabilityService PublicationAvailabilityService => _publicationAvailabilityService.Object;
        private IPublicationModelFactory PublicationModelFactory => _publicationModelFactory.Object;
        private IRevertActionHandler RevertActionHandler => _revertActionHandler.Object;
        private IRalmetraDialogService RalmetraDialogService => _ralmetraDialogService.Object;
        private IRealmFactory RealmFactory => _realmFactory.Object;
    }
}
