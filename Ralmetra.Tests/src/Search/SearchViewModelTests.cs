/*
 * Exercises SearchViewModel through two small subclasses. One fills in the generic base's Items
 * property so ShowPublicationOptionsCommand can be tested. The other exposes Search so many
 * searches can be started at once. The publication-options tests build a mocked local search
 * result whose PublicationModel wraps a mocked publication, then check the dialog service call.
 * TearDown runs after every test and disposes only the fields that hold an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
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
using Ralmetra.Search;
using Ralmetra.Search.Items;
using Ralmetra.Shelf.Publication;
using Moq;
using NUnit.Framework;
using Realms;

namespace Ralmetra.Tests.Search
{
    [TestFixture]
    public class SearchViewModelTests
    {
        private IContainer _container;
        private Mock<IAudioDownloadService> _audioDownloadService;
        private Mock<ICoverDownloadService> _coverDownloadService;
        private Mock<IPublicationDownloadService> _publicationDownloadService;
        private Mock<IPublicationOpenHandler> _publicationOpenHandler;
        private Mock<IMainScreenTabsController> _mainScreenTabsController;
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
        private Mock<ISearchService> _searchService;
        private Mock<IDialogService> _dialogService;
        private Mock<IPlatformInfo> _platformInfo;
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        [TearDown]
        public void TearDown()
        {
            ((IDisposable)_container)?.Dispose();
            // The null-conditional calls skip disposal for a Realm or config that a test never
            // created; the Realm is released before the FakeRealmConfig.
            _realm?.Dispose();
            _fakeRealmConfig?.Dispose();
        }

        [Test]
        public void ShowPublicationOptionsCommand_CommandParameterIsNull_ThrowsArgumentNullException()
        {
            var searchViewModel = new TestSearchViewModelBase(_container);

            // A null command parameter must surface from Execute as ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() =>
            {
                searchViewModel.ShowPublicationOptionsCommand.Execute(null);
            });
        }

        /// <summary>
        /// Passing a search result item must request the options dialog exactly once; Times.Once
        /// fails on zero calls or on repeated calls.
        /// </summary>
        [Test]
        public void ShowPublicationOptionsCommand_CommandParameterIsPassed_DialogIsDisplayed()
        {
            // Arrange
            var testSearchViewModelBase = new TestSearchViewModelBase(_container);
            // The stubbed publication is an ebook-only, untrashed item with a random LocalId and
            // RemoteId 1.
            var publicationEpub = new Mock<IPublication>();
            publicationEpub.Setup(x => x.LocalId).Returns(Guid.NewGuid());
            publicationEpub.Setup(x => x.RemoteId).Returns(1);
            publicationEpub.Setup(x => x.IsTrashed).Returns(false);
            publicationEpub.Setup(x => x.HasAudioContent).Returns(false);
            publicationEpub.Setup(x => x.HasEbookContent).Returns(true);

            var epubPublicationModel = new Mock<IPublicationModel>();
            epubPublicationModel.Setup(x => x.Publication).Returns(publicationEpub.Object);

            var searchResultLocalBookItem = new Mock<ISearchResultLocalBookItem>();
            searchResultLocalBookItem.Setup(x => x.PublicationModel).Returns(epubPublicationModel.Object);
            // ShowPublicationOptions is matched for any Guid and any string. It returns
            // Observable.Empty, a sequence that completes at once with no values.
            _ralmetraDialogService
                .Setup(x => x.ShowPublicationOptions(It.IsAny<Guid>(),
                    It.IsAny<string>()))
                .Returns(Observable.Empty<Unit>());

            // Act
            testSearchViewModelBase.ShowPublicationOptionsCommand.Execute(searchResultLocalBookItem.Object);

            // Assert
            _ralmetraDialogService.Verify(
                x => x.ShowPublicationOptions(It.IsAny<Guid>(), It.IsAny<string>()),
                Times.Once);
        }

        [Test]
        public async Task Refresh_HandleMultipleSearchRequestsConcurrently()
        {
            var searchViewModel = new TestSearchViewModel(_container);

            // Ten searches, with texts from "search text - 1" to "search text - 10", run
            // concurrently via Parallel.ForEachAsync. Awaiting each returned observable waits for
            // its last value, so the test fails if any search throws or, under Rx await semantics,
            // completes without a value.
            await Parallel.ForEachAsync(Enumerable.Range(1, 10), async (i, token) =>
            {
                await searchViewModel.RefreshTest($"search text - {i}");
            });
        }

        /// <summary>
        /// Closes the generic base over IEnumerable&lt;ISearchItem&gt; and ISearchItem and gives
        /// Items a plain auto-property, so the base's commands can be exercised directly.
        /// </summary>
        private class TestSearchViewModelBase : SearchViewModel<IEnumerable<ISearchItem>, ISearchItem>
        {
            public TestSearchViewModelBase(IContainer container) : base(container)
            {
            }

            public override IEnumerable<ISearchItem> Items { get; protected set; }
        }

        /// <summary>
        /// Uses the non-generic SearchViewModel and exposes its Search through RefreshTest, which
        /// returns the observable unchanged. The tuple holds an item sequence, a flag and an item
        /// list.
        /// </summary>
        private class TestSearchViewModel : SearchViewModel
        {
            public TestSearchViewModel(IContainer container) : base(container)
            {
            }

            public IObservable<(IEnumerable<ISearchItem>, bool, List<ISearchItem>)> RefreshTest(string searchText)
            {
                return Search(searchText);
            }
        }
    }
}
