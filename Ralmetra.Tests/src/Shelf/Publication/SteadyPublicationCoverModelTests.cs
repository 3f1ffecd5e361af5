/*
 * Tests for SteadyPublicationCoverModel, which is built either from an IPublication or from an
 * optional cover URL plus a remote id. Before each test, Setup sets the reactive extensions up
 * with an immediate schedule and registers a strict ICoverService mock in a fresh DryIoc
 * container, so the cover lookups the model makes reach that mock. The tests cover the null guard,
 * PublicationRemoteId, CoverUrl change notifications from CoverDownloaded and TempFileDownloaded,
 * single service calls when CoverUrl is read, and that Dispose stops CoverUrl notifications from
 * CoverDownloaded.
 */
using Ralmetra.Core.TestUtils.Extensions;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Temp;
using Ralmetra.Mobile.Sync.Events.Downloads;
using Ralmetra.Publication;
using Ralmetra.Shelf.Publication;
using Moq;
using NUnit.Framework;
using Optional;
using System;

namespace Ralmetra.Tests.Shelf.Publication
{
    [TestFixture]
    public class SteadyPublicationCoverModelTests
    {
        /// <summary>
        /// Handed to Init in Setup; the event tests assert straight after publishing, so they
        /// depend on handlers running without deferral.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private Mock<ICoverService> _coverService;

        [SetUp]
        public void Setup()
        {
            System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);
            // Strict makes any call without a setup throw, so a test that builds a model without
            // setting up the service also shows that construction does not call it.
            _coverService = new Mock<ICoverService>(MockBehavior.Strict);
            var container = new DryIocAdapter();
            container.RegisterConstant<ICoverService>(_coverService.Object);
            // Configured anew each test so a mock and its recorded calls from an earlier test do
            // not carry over.
            IoCContainer.ConfigureContainer(container);
        }

        [Test]
        public void SteadyPublicationCoverModel_CtorHasNullGuard()
        {
            Assert.Throws<ArgumentNullException>(
                () =>
                {
                    // The null-forgiving operator only silences the nullable warning so that a
                    // real null reaches the constructor.
                    IPublication publication = null!;
                    _ = new SteadyPublicationCoverModel(publication);
                });
        }

        [Test]
        public void ConstructionWithPublication_SetsUpPublicationRemoteId()
        {
            // given
            var givenPublicationRemoteId = 100L;
            // Only RemoteId is set up, so the constructor or PublicationRemoteId reading any other
            // member of this strict mock would throw.
            var publicationMock = new Mock<IPublication>(MockBehavior.Strict);
            publicationMock.Setup(x => x.RemoteId).Returns(givenPublicationRemoteId);
            using (var model = new SteadyPublicationCoverModel(publicationMock.Object))
            {
                // then
                Assert.AreEqual(givenPublicationRemoteId, model.PublicationRemoteId);
            }
        }

        [Test]
        public void Construction_SetsUpPublicationRemoteId()
        {
            using (var model = new SteadyPublicationCoverModel("https://cover.jpg".Some(), 100L))
            {
                Assert.AreEqual(100L, model.PublicationRemoteId);
            }
        }

        [Test]
        public void SteadyPublicationCoverModel_CoverDownloadedIsPublished_PropertyChangedEventIsRaisedOnCoverUrl()
        {
            // given
            var publicationRemoteId = 100L;
            var givenTestId = Guid.NewGuid();
            var publicationMock = new Mock<IPublication>(MockBehavior.Strict);
            publicationMock.Setup(x => x.LocalId).Returns(givenTestId);
            publicationMock.Setup(x => x.RemoteId).Returns(publicationRemoteId);
            // The item carries the same Guid the mock returns as LocalId, tying the published
            // download to this publication.
            var item = CoverDownloadItem.Playback(givenTestId, new Uri("file://"), "destination", 0);
            using (var viewModel = new SteadyPublicationCoverModel(publicationMock.Object))
            {
                viewModel.AssertPropertyChangedWasRaised(
                    vm => vm.CoverUrl,
                    _ => CoverDownloaded.Publish(item));
            }
        }

        [Test]
        public void SteadyPublicationCoverModel_TempFileDownloadedIsPublished_PropertyChangedEventIsRaisedOnCoverUrl()
        {
            using (var viewModel = new SteadyPublicationCoverModel("https://cover.jpg".Some(), 100L))
            {
                viewModel.AssertPropertyChangedWasRaised(
                    vm => vm.CoverUrl,
                    _ => TempFileDownloaded.Publish(TempFileResponse.CreateSuccessResponse(It.IsAny<Guid>(), new Uri("https://cover.jpg"))));
            }
        }

        [Test]
        public void SteadyPublicationCoverModel_CoverUrl_RetrieveCoverOnce()
        {
            // given
            const long publicationRemoteId = 100L;
            var publicationMock = new Mock<IPublication>(MockBehavior.Strict);
            publicationMock.Setup(x => x.RemoteId).Returns(publicationRemoteId);
            // Required by the strict mock; returning PlaceHolder gives the asserted path a known
            // value.
            _coverService.Setup(x => x.RetrieveCover(It.IsAny<IPublication>())).Returns(PublicationCover.PlaceHolder);
            
            using (var model = new SteadyPublicationCoverModel(publicationMock.Object))
            {
                // then
                Assert.AreEqual(PublicationCover.PlaceHolder.Path, model.CoverUrl);
                // CoverUrl was read once above, so exactly one call means nothing else fetched the
                // cover.
                _coverService.Verify(x => x.RetrieveCover(publicationMock.Object), Times.Once);
            }
        }

        [Test]
        public void SteadyPublicationCoverModel_CoverUrl_RetrieveTempCoverOnce()
        {
            using (var model = new SteadyPublicationCoverModel("https://cover.jpg".Some(), 100L))
            {
                // Set up only after construction, which works because building the URL-based model
                // does not call RetrieveTempCover on the strict mock.
                _coverService.Setup(x => x.RetrieveTempCover(It.IsAny<long>(), It.IsAny<Uri>())).Returns(PublicationCover.PlaceHolder);
                // then
                Assert.AreEqual(PublicationCover.PlaceHolder.Path, model.CoverUrl);
                // The expected arguments are the remote id and the URL passed to the constructor
                // inside the option.
                _coverService.Verify(x => x.RetrieveTempCover(100L, new Uri("https://cover.jpg")), Times.Once);
            }
        }

        [Test]
        public void Dispose_ReleasesCoverDownloadedSubscription()
        {
            // given
            var publicationRemoteId = 100L;
            var givenTestId = Guid.NewGuid();
            var publicationMock = new Mock<IPublication>(MockBehavior.Strict);
            publicationMock.Setup(x => x.LocalId).Returns(givenTestId);
            publicationMock.Setup(x => x.RemoteId).Returns(publicationRemoteId);
            var item = CoverDownloadItem.Playback(givenTestId, new Uri("file://"), "destination", 0);
            var viewModel = new SteadyPublicationCoverModel(publicationMock.Object);
            
            // Disposed explicitly instead of through using, so the following check runs against
            // the disposed instance.
            viewModel.Dispose();
            
            viewModel.AssertPropertyChangedWasNotRaised(
                vm => vm.CoverUrl,
                _ => CoverDownloaded.Publish(item));
        }
    }
}
