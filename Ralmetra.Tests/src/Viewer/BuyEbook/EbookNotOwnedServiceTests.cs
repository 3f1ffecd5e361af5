/*
 * Unit tests for EbookNotOwnedService, which is built from mocked dependencies next to a realm and
 * its fake config that TearDown disposes after each test. One test checks null guards on the
 * service's constructors and public methods. The others drive TryToOpenEbookFromAudio after
 * stubbing the unlimited format, the buy transaction, sync, position mapping and the ebook
 * download. Each stub returns an Observable.Return, which emits synchronously during Subscribe, so
 * a test can set a flag in its callback and assert on it straight after subscribing. Helper
 * methods build stubbed responses, such as available-formats streams holding a single item.
 */
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models.Attributes;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Publications.Formats;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Publication;
using Moq;
using Optional;
using Realms;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using Ralmetra.Viewer;
using UnitTests.Ralmetra.Mobile.Viewer.PdfViewer.MultipleConversions.Client;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Viewer.BuyEbook;
using Ralmetra.Viewer.DrmViolated;
using Ralmetra.Viewer.HtmlPreview;
using NUnit.Framework;
using Publication = Ralmetra.Mobile.Db.Publications.Models.Publication;

namespace Ralmetra.Tests.Viewer.BuyEbook
{
    [TestFixture]
    public partial class EbookNotOwnedServiceTests
    {
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private Mock<IRealmFactory> _realmFactory;
        private Mock<IAvailableFormatsClientFactory> _formatsClientFactory;
        private Mock<IBuyHandler> _buyHandler;
        private Mock<ISyncRequestController> _syncRequestController;
        private Mock<ISyncManager> _syncManager;
        private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
        private Mock<IUnlimitedInfo> _unlimitedInfo;
        private Mock<IAvailableFormatsClient> _formatsClient;
        private Mock<IPublicationRepository> _publicationRepository;
        private Mock<ITrashWorkflow> _trashWorkflow;
        private Mock<IRemoveFileWorkflow> _removeFileWorkflow;
        private Mock<IViewerDownloadService> _viewerDownloadService;
        private Mock<IPublicationPositionService> _publicationPositionService;
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;

        /// <summary>
        /// Helpers that run a delegate against the shared realm or the repository mock's object and
        /// hand back its result, so query code can be written inline as a lambda.
        /// </summary>
        private (SaleChannels SaleChannels, long RemoteId, Option<long> UnlimitedId) QueryRealm(Func<Realm, (SaleChannels SaleChannels, long RemoteId, Option<long> UnlimitedId)> action) => action(_realm);
        private void UseRealm(Action<Realm> action) => action(_realm);
        private Option<(Guid PubId, bool IsAdded)> QueryAddedPublication(Func<IPublicationRepository, Option<(Guid PubId, bool IsAdded)>> action) => action(_publicationRepository.Object);
        private Option<Guid> QueryPublicationId(Func<IPublicationRepository, Option<Guid>> action) => action(_publicationRepository.Object);
        private void UseRepository(Action<IPublicationRepository> action) => action(_publicationRepository.Object);

        [TearDown]
        public void TearDown()
        {
            // The realm is disposed first, then the fake config, so no realm remains open once the
            // config is torn down.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        [Test]
        public void VerifyThatEbookNotOwnedServiceHasNullGuards()
        {
            NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(EbookNotOwnedService));
            NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(EbookNotOwnedService));
        }

        /// <summary>
        /// Async iterator that completes at once and yields exactly one null response, for cases
        /// where the formats endpoint returns nothing.
        /// </summary>
        private static async IAsyncEnumerator<AvailableFormatsResponseDTO> CreateNullResponse()
        {
            var result = await Task.FromResult<AvailableFormatsResponseDTO>(null);
            yield return result;
        }

        [Test]
        public void TryToOpenEbookFromSynchrobook_RequestsDownloadEbook_AfterMappingIsDownloaded()
        {
            // Arrange
            var sut = CreateSut();
            // Set only inside onNext; because every stubbed observable emits synchronously, it is
            // already true when the assert after Subscribe runs if a value was pushed.
            bool wasPublished = false;

            var audioId = Guid.NewGuid();
            var remoteId = SetupUnlimitedFormat(audioId);
            SetupBuyEbook();
            var ebookId = SetupSync(remoteId);
            // Position mapping from the audiobook succeeds for any pair of ids, so the flow is not
            // stopped before the download step.
            _publicationPositionService.Setup(x => x.MapPositionFromAudiobook(It.IsAny<Guid>(), It.IsAny<Guid>())).Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));
            _viewerDownloadService.Setup(x => x.DownloadEbook(It.IsAny<Guid>())).Returns(Observable.Return(Option.Some<Unit, ViewerDownloadError>(Unit.Default)));

            // Act
            sut.TryToOpenEbookFromAudio(audioId).Subscribe(res =>
            {
                wasPublished = true;

                // Assert
                Assert.IsFalse(res.GetError().HasValue);
            }, e => Console.WriteLine(e));

            // Assert
            Assert.IsTrue(wasPublished);
            // Checks that the download was requested with the exact ebook id returned by
            // SetupSync, not just with any id.
            _viewerDownloadService.Verify(x => x.DownloadEbook(ebookId));
        }

        [Test]
        public void TryToOpenEbookFromSynchrobook_PushError_DownloadEbookIsCanceled()
        {
            // Arrange
            var sut = CreateSut();
            bool wasPublished = false;

            var audioId = Guid.NewGuid();
            var remoteId = SetupUnlimitedFormat(audioId);
            SetupBuyEbook();
            var ebookId = SetupSync(remoteId);
            _publicationPositionService.Setup(x => x.MapPositionFromAudiobook(It.IsAny<Guid>(), It.IsAny<Guid>())).Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));

            // Download fails with DownloadFailed and no inner PublicationDownloadError; the
            // service is expected to surface this as an error result rather than as an OnError.
            SetupEbookDownload(ebookId, Option.None<Unit, ViewerDownloadError>(ViewerDownloadError.DownloadFailed(Option.None<PublicationDownloadError>())));

            // Act
            sut.TryToOpenEbookFromAudio(audioId).Subscribe(res =>
            {
                wasPublished = true;

                // Assert
                Assert.IsTrue(res.GetError().HasValue);
            });

            // Assert
            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void TryToOpenEbookFromSynchrobook_PushError_DownloadEbookHasError()
        {
            // Arrange
            var sut = CreateSut();
            bool wasPublished = false;

            var audioId = Guid.NewGuid();
            var remoteId = SetupUnlimitedFormat(audioId);
            SetupBuyEbook();
            var ebookId = SetupSync(remoteId);
            _publicationPositionService.Setup(x => x.MapPositionFromAudiobook(It.IsAny<Guid>(), It.IsAny<Guid>())).Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));

            // Same as the previous case, but the failure carries NoNetworkError as its inner
            // cause. The result must still hold an error.
            SetupEbookDownload(ebookId, Option.None<Unit, ViewerDownloadError>(ViewerDownloadError.DownloadFailed(PublicationDownloadError.NoNetworkError.Some())));

            // Act
            sut.TryToOpenEbookFromAudio(audioId).Subscribe(res =>
            {
                wasPublished = true;

                // Assert
                Assert.IsTrue(res.GetError().HasValue);
            });

            // Assert
            Assert.IsTrue(wasPublished);
        }

        /// <summary>
        /// Stubs DownloadEbook for any id to return the given result. GetPublicationById answers
        /// with a mock publication whose LocalId is ebookId, but only when called with ebookId
        /// itself.
        /// </summary>
        private void SetupEbookDownload(Guid ebookId, Option<Unit, ViewerDownloadError> downloadResult)
        {
            var mockPublication = new Mock<IPublication>();
            mockPublication.Setup(x => x.LocalId).Returns(ebookId);

            _viewerDownloadService.Setup(x => x.DownloadEbook(It.IsAny<Guid>())).Returns(Observable.Return(downloadResult));
            _publicationRepository.Setup(x => x.GetPublicationById(ebookId)).Returns(mockPublication.Object.Some());
        }

        private void SetupBuyEbook()
        {
            // StartTransaction succeeds for any remote id and flag, returning an empty
            // BuyStatusNewResponse wrapped in Some.
            _buyHandler
                .Setup(x => x.StartTransaction(It.IsAny<long>(), It.IsAny<bool>()))
                .Returns(Option.Some<BuyStatusNewResponse, Exception>(new BuyStatusNewResponse()));
        }

        /// <summary>
        /// Overload for formats that carry no unlimited id; it forwards Option.None&lt;long&gt;()
        /// and keeps the other defaults.
        /// </summary>
        private static IAsyncEnumerator<AvailableFormatsResponseDTO> CreateFormatsResponse(
            bool hasErrors = false, bool hasFormats = true, long remoteId = 1)
        {
            return CreateFormatsResponse(Option.None<long>(), hasErrors, hasFormats, remoteId);
        }

        /// <summary>
        /// Builds a single-item stream. With hasFormats, one AvailableFormatsDTO for remoteId has
        /// Epub set to Purchased. For example, Some(5) with remoteId 7 gives id 7 and UnlimitedIds
        /// [5]. With hasFormats false the list is empty, and hasErrors fills Errors from a fixed
        /// message.
        /// </summary>
        private static async IAsyncEnumerator<AvailableFormatsResponseDTO> CreateFormatsResponse(
            Option<long> unlimitedId, bool hasErrors = false, bool hasFormats = true, long remoteId = 1)
        {
            var formats = new List<AvailableFormatsDTO>();
            if (hasFormats)
            {
                var availableFormats = new AvailableFormatsDTO(remoteId, Epub: AvailableFormat.Purchased);
                // UnlimitedIds is assigned only when an id is present; with None it keeps whatever
                // the DTO holds by default.
                unlimitedId.MatchSome(id => availableFormats.UnlimitedIds = new[] { id });

                formats.Add(availableFormats);
            }

            var response = new AvailableFormatsResponseDTO(formats);
            if (hasErrors)
            {
                response.Errors = "some error".AsEnumerable();
            }

            // Task.FromResult is already complete, so the await does not suspend and the one
            // response is yielded on the first MoveNextAsync.
            var result = await Task.FromResult(response);
            yield return result;
        }

        /// <summary>
        /// Passes the mocks' Object instances in the constructor's parameter order. Each test must
        /// call this after its mocks exist, but stubs may still be added afterwards because Moq
        /// reads setups when a call is made.
        /// </summary>
        private EbookNotOwnedService CreateSut()
        {
            return new EbookNotOwnedService(_realmFactory.Object, _formatsClientFactory.Object,
                _buyHandler.Object, _syncRequestController.Object,
                _syncManager.Object,
                _trashWorkflow.Object,
                _removeFileWorkflow.Object, _viewerDownloadService.Object, _publicationPositionService.Object);
        }
    }
}
