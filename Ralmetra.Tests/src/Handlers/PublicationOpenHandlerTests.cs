/*
 * Tests for PublicationOpenHandler.OpenOrDownload. Each test builds a fresh dependency-injection
 * container of Moq mocks in SetUp and passes it to a new handler. It configures a publication
 * model and an IUnlimitedInfo, subscribes to the returned observable, and then verifies which
 * collaborator was called. One test checks the open path for a downloaded, licensed publication.
 * The others check which ChoosePresentationMode argument the handler passes to the dialog service
 * when no presentation mode is known.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Linq;
using System.Reactive.Subjects;
using Moq;
using NUnit.Framework;
using Optional;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events.DomainEvents;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Shelf.Publication;
using Ralmetra.Shelf.Publication.PresentationMode;

namespace Ralmetra.Tests.Handlers
{
    [TestFixture]
    public partial class PublicationOpenHandlerTests
    {
        readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        /// <summary>
        /// Nullable because the mocks are only created in SetUp, which runs before every test, so
        /// no mock setup or recorded call carries over between tests.
        /// </summary>
        Mock<IRalmetraDialogService>? _dialogService;
        Mock<IOpenWorkflow>? _openWorkflow;
        Mock<IConnectivity>? _connectivity;
        Mock<IPublicationDownloadService>? _downloadService;
        Mock<IPublicationNotificationController>? _notificationController;
        Mock<INetworkDownloadPermissionHandler>? _downloadPermissionHandler;
        Mock<INativeNavigationService>? _navigationService;

        IContainer? _container;

        [SetUp]
        public void SetUp()
        {
            // Configures the shared reactive extensions with this fixture's scheduler before any
            // handler is built, so the observable chains under test use it.
            System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);

            _container = new DryIocAdapter();

            _dialogService = new Mock<IRalmetraDialogService>();
            _openWorkflow = new Mock<IOpenWorkflow>();
            _connectivity = new Mock<IConnectivity>();
            _downloadService = new Mock<IPublicationDownloadService>();
            _notificationController = new Mock<IPublicationNotificationController>();
            _downloadPermissionHandler = new Mock<INetworkDownloadPermissionHandler>();
            _navigationService = new Mock<INativeNavigationService>();

            // Each mock's Object is registered as a constant, so the handler resolves the same
            // instances whose setups and calls the tests inspect.
            _container.RegisterConstant(_dialogService.Object);
            _container.RegisterConstant(_openWorkflow.Object);
            _container.RegisterConstant(_connectivity.Object);
            _container.RegisterConstant(_downloadService.Object);
            _container.RegisterConstant(_notificationController.Object);
            _container.RegisterConstant(_downloadPermissionHandler.Object);
            _container.RegisterConstant(_navigationService.Object);

            // Also installs the container globally, in case the handler or its helpers resolve
            // services through IoCContainer rather than the instance passed to the constructor.
            IoCContainer.ConfigureContainer(_container);
        }

        [Test]
        public void OpenOrDownload_PublicationIsDownloaded_ReturnsTrue()
        {
            // Arrange
            var publication = new Mock<IPublication>();
            publication.Setup(x => x.RemoteId).Returns(1);
            publication.Setup(x => x.IsDownloaded).Returns(true);
            publication.Setup(x => x.IsSynchrobook).Returns(false);
            // A downloaded, valid-license ebook is set up so the handler should take the direct
            // open path instead of downloading or asking for a mode.
            publication.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
            publication.Setup(x => x.IsEbook).Returns(true);
            publication.Setup(x => x.IsUnlimited).Returns(true);
            publication.Setup(x => x.IsLibraryUnlimited).Returns(true.Some());
            publication.Setup(x => x.PresentationMode).Returns(PresentationMode.Ebook.Some());

            var publicationModel = new Mock<IPublicationModel>();
            // Option.None is passed as a method group, so Moq evaluates it on each access; the
            // publication therefore reports no download error.
            publicationModel.Setup(x => x.Error).Returns(Option.None<PublicationDownloadError>);
            publicationModel.Setup(x => x.Publication).Returns(publication.Object);

            var unlimitedInfo = new Mock<IUnlimitedInfo>();
            unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);

            // TryOpen only returns true for these exact publication and unlimitedInfo instances,
            // plus any bool; other arguments get Moq's default of false.
            _openWorkflow?.Setup(x => x.TryOpen(publication.Object, unlimitedInfo.Object, It.IsAny<bool>()))
                         .Returns(true);

            var handler = new PublicationOpenHandler(_container!);

            var openHandled = false;

            // Where(x => x) drops false emissions, so openHandled only flips when the handler
            // reports a successful open. The asserts run right after Subscribe returns, so the
            // test relies on the result being emitted synchronously.
            handler.OpenOrDownload(publicationModel.Object, unlimitedInfo.Object)
                   .Where(x => x)
                   .Subscribe(_ => openHandled = true);

            _openWorkflow?.Verify(x => x.TryOpen(It.IsAny<IPublication>(), It.IsAny<IUnlimitedInfo>(), It.IsAny<bool>()));
            publication.Verify(x => x.CheckLicenseState());
            // IsDownloaded must be read exactly once; a second read during the flow fails this
            // verification.
            publication.Verify(x => x.IsDownloaded, Times.Once);

            Assert.IsTrue(openHandled);
        }

        [Test]
        public void OpenOrDownload_PublicationIsSynchrobookWithUnknownPresentationFormat_ShowChoosePresentationModeDialogIsOpened()
        {
            // Arrange
            var (_, publicationModel, _) = SetupEbookToBeOpened(
                null, true, false, 100, 200,
                availableFormat: AvailableFormat.Epub_Mp3);

            var unlimitedInfo = new Mock<IUnlimitedInfo>();

            // An empty observable completes without a choice, so the flow stops after the dialog
            // and only the dialog call itself is checked.
            _dialogService!.Setup(x => x.ShowChoosePresentationMode(It.IsAny<ChoosePresentationMode>()))
                .Returns(Observable.Empty<Option<PresentationMode>>());

            var handler = new PublicationOpenHandler(_container!);

            // Act
            handler.OpenOrDownload(publicationModel, unlimitedInfo.Object)
                   .Subscribe();

            // Assert
            var modeParam = ChoosePresentationMode.FromLocalSynchrobook(100, 200);
            // Moq compares the expected argument with Equals, so this passes only if
            // ChoosePresentationMode values built from the same numbers compare equal. Here the
            // two numbers given to the setup, 100 and 200, must reach FromLocalSynchrobook
            // unchanged.
            _dialogService.Verify(x => x.ShowChoosePresentationMode(modeParam));
        }

        [Test]
        public void OpenOrDownload_ShowsChoosePresentationModeDialog_EbookWithoutPresentationFormatAndUserIsAbleToBuyAudio()
        {
            // The account can read unlimited titles and access audio but is not a library account.
            // The expected dialog argument is FromLocalEbook(100), built from the fourth setup
            // value; the value 2 does not appear in it.
            var (_, publicationModel, _) = SetupEbookToBeOpened(null, false, false, 100, 2, true, availableFormat: AvailableFormat.Epub_Mp3);

            var unlimitedInfo = new Mock<IUnlimitedInfo>();

            unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfo.Setup(x => x.IsLibrary).Returns(false);
            unlimitedInfo.Setup(x => x.CanAccessAudio).Returns(true);

            _dialogService!.Setup(x => x.ShowChoosePresentationMode(It.IsAny<ChoosePresentationMode>()))
                .Returns(Observable.Empty<Option<PresentationMode>>);

            var handler = new PublicationOpenHandler(_container!);

            // Disposing at the end of the test releases the subscription, even though the empty
            // dialog result already completes the chain.
            using var disposable = handler.OpenOrDownload(publicationModel, unlimitedInfo.Object).Subscribe();

            var modeParam = ChoosePresentationMode.FromLocalEbook(100);
            _dialogService.Verify(x => x.ShowChoosePresentationMode(modeParam));
        }

        [Test]
        public void OpenOrDownload_ShowsChoosePresentationModeDialog_AudiobookWithoutPresentationFormatAndUserIsAbleToBuyEbook()
        {
            // Only the publication model, Item2, is needed. Here the 100 that reaches
            // FromLocalAudiobook is the fifth setup argument, not the fourth as in the ebook
            // tests.
            var publicationModel = SetupAudiobookToBeOpened(
                null, false, false, 1, 100, true).Item2;

            var unlimitedInfo = new Mock<IUnlimitedInfo>();
            unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfo.Setup(x => x.IsLibrary).Returns(false);

            _dialogService!.Setup(x => x.ShowChoosePresentationMode(It.IsAny<ChoosePresentationMode>()))
                .Returns(Observable.Empty<Option<PresentationMode>>);

            var handler = new PublicationOpenHandler(_container!);

            using var disposable = handler.OpenOrDownload(publicationModel, unlimitedInfo.Object).Subscribe();

            var modeParam = ChoosePresentationMode.FromLocalAudiobook(100);
            _dialogService.Verify(x => x.ShowChoosePresentationMode(modeParam));
        }

        [Test]
        public void OpenOrDownload_ShowsChoosePresentationModeDialog_EbookWithTtsWithoutPresentationFormatAndUserIsAbleToBuyAudio()
        {
            // Same as the non-TTS ebook test except that the third flag is true. The expected
            // FromLocalEbook(100) is identical, so the test asserts that this flag does not change
            // the dialog argument.
            var (_, publicationModel, _) = SetupEbookToBeOpened(
                null, false, true, 100, 2, true,
                availableFormat: AvailableFormat.Epub_Mp3);

            var unlimitedInfo = new Mock<IUnlimitedInfo>();

            unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
            unlimitedInfo.Setup(x => x.IsLibrary).Returns(false);
            unlimitedInfo.Setup(x => x.CanAccessAudio).Returns(true);

            _dialogService!.Setup(x => x.ShowChoosePresentationMode(It.IsAny<ChoosePresentationMode>()))
                .Returns(Observable.Empty<Option<PresentationMode>>);

            var handler = new PublicationOpenHandler(_container!);

            using var disposable = handler.OpenOrDownload(publicationModel, unlimitedInfo.Object).Subscribe();

            var modeParam = ChoosePresentationMode.FromLocalEbook(100);
            _dialogService.Verify(x => x.ShowChoosePresentationMode(modeParam));
        }

        /// <summary>
        /// Convenience overload that fixes the presentation mode to Ebook and drops the third tuple
        /// item for callers that only need the ebook mock and the model.
        /// </summary>
        static (Mock<IEbook>, IPublicationModel) SetupEbookToBeOpened(
            bool isSynchrobook = false, bool hasTtsContent = false)
        {
            var (ebook, publicationModel, _) = SetupEbookToBeOpened(
                PresentationMode.Ebook, isSynchrobook, hasTtsContent);
            return (ebook, publicationModel);
        }
    }
    
}
