/*
 * Tests DeleteCoverHandler, which reacts to KindleCoverEvents.DeleteKindlePublicationCover
 * carrying a remote publication id. In the shown test the Kindle repository returns no publication
 * for id 1, and the event is then published. The test checks that the lookup ran exactly once. It
 * also checks that no cover check, path lookup, file deletion or ClearImageCacheRequested event
 * followed. TearDown disposes the handler before the container.
 */
using System;
using System.Reactive.Linq;
using Daltevan.DownloadManager;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.ImageEvents;
using Ralmetra.Handlers;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Events;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class DeleteCoverHandlerTests
{
    private const string CoverFilePath = "CoverFilePath";
    private const string KindleCoverFilePath = "KindleCoverFilePath";
    private const string PlaybackCoverFilePath = "PlaybackCoverFilePath";

    private Mock<IRealmFactory> _realmFactory;
    private Mock<IKindleRealmFactory> _kindleRealmFactory;
    private Mock<IPublicationRepository> _publicationRepository;
    private Mock<IKindlePublicationRepository> _kindlePublicationRepository;
    private Mock<IPublicationFileService> _publicationFileService;
    private Mock<IKindlePublicationFileService> _kindlePublicationFileService;
    private Mock<IExtendedStorageManager> _storageManager;
    private IContainer _container;
    private Option<DeleteCoverHandler> _sut;

    [TearDown]
    public void TearDown()
    {
        _ = _sut.Dispose();
        _container.Dispose();
    }

    [Test]
    public void Constructor_ContainerIsNull_ThrowsANR() => _ = Assert.Throws<ArgumentNullException>(() =>
                                                             {
                                                                 _ = new DeleteCoverHandler(null);
                                                             });

    [Test]
    public void HandleDeleteKindlePublicationCover_PublicationNotFound_NothingHappens()
    {
        // arrange
        _ = _kindlePublicationRepository
            .Setup(x => x.GetPublicationByRemoteId(1L))
            .Returns(Option.None<IKindlePublication>());
        // Only the subscription below sets this flag; it must stay false if the handler stops at
        // the missing publication.
        var clearImageCacheWasPublished = false;

        // The subscription is made before the handler exists and before the event is published, so
        // no cache-clear request is missed. Take(1) ends the stream after the first request, and
        // using disposes the subscription when the test returns.
        using var clearImageCacheSubscription = EventsHub.EventsStream<ClearImageCacheRequested>()
            .Take(1)
            .Subscribe(a => clearImageCacheWasPublished = true);

        // SomeNotNull wraps the handler in an Option, which TearDown disposes.
        _sut = new DeleteCoverHandler(_container).SomeNotNull();

        // act
        _ = KindleCoverEvents.DeleteKindlePublicationCover.Publish(1L);

        // Assert.Multiple runs every check and reports all failures together instead of stopping
        // at the first one.
        Assert.Multiple(() =>
        {
            // assert
            _kindlePublicationRepository.Verify(x => x.GetPublicationByRemoteId(1L), Times.Once);

            _kindlePublicationFileService.Verify(x => x.CoverFileExists(It.IsAny<IKindlePublication>()), Times.Never);

            _kindlePublicationFileService.Verify(x => x.GetCoverAbsolutePath(It.IsAny<IKindlePublication>()),
                Times.Never);

            _storageManager.Verify(x => x.DeleteFile(It.IsAny<string>()), Times.Never);

            // The flag is read as soon as Publish returns, so it only catches a request delivered
            // during that call.
            Assert.IsFalse(clearImageCacheWasPublished);
        });
    }

    /// <summary>
    /// Runs an action against the repository mock's object, for tests that set it up or inspect it
    /// directly.
    /// </summary>
    private void RepositoryAction(Action<IPublicationRepository> action)
    {
        action(_publicationRepository.Object);
    }

    private void KindleRepositoryAction(Action<IKindlePublicationRepository> action)
    {
        action(_kindlePublicationRepository.Object);
    }
}
