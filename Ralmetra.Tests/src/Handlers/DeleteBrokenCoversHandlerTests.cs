/*
 * Sets up the fixture for DeleteBrokenCoversHandler, whose only test here checks that a null
 * container is rejected. The fields hold the main and Kindle realms with their fake configs, plus
 * mocks for the realm factories, file services, storage, image checking and both repositories.
 * RealmConfigure and KindleRealmConfigure pass the matching realm to a caller-supplied action, so
 * a test can seed it with data. TearDown disposes the handler, then the container, then each realm
 * followed by its fake config.
 */
using System;
using Daltevan.DownloadManager;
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
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class DeleteBrokenCoversHandlerTests
{
    private const string CoverFilePath = "CoverFilePath";
    private const string KindleCoverFilePath = "KindleCoverFilePath";
    private const string PlaybackCoverFilePath = "PlaybackCoverFilePath";

    private IContainer _container;
    private Realm _realm;
    private Realm _kindleRealm;
    private FakeRealmConfig _fakeRealmConfig;
    private FakeKindleRealmConfig _fakeKindleRealmConfig;

    private Mock<IRealmFactory> _realmFactory;
    private Mock<IKindleRealmFactory> _kindleRealmFactory;
    private Mock<IPublicationFileService> _publicationFileService;
    private Mock<IKindlePublicationFileService> _kindlePublicationFileService;
    private Mock<IExtendedStorageManager> _storageManager;
    private Mock<IImageChecker> _imageChecker;
    private Mock<IPublicationRepository> _publicationRepository;
    private Mock<IKindlePublicationRepository> _kindlePublicationRepository;
    /// <summary>
    /// Wrapped in an Option; a test that never builds the handler, such as the constructor test,
    /// leaves it at its default.
    /// </summary>
    private Option<DeleteBrokenCoversHandler> _sut;

    [TearDown]
    public void TearDown()
    {
        // The handler goes first, while the container and realms it may use still exist.
        _ = _sut.Dispose();
        _container.Dispose();
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
        _kindleRealm.Dispose();
        _fakeKindleRealmConfig.Dispose();
    }

    [Test]
    public void Constructor_ContainerIsNull_ThrowsANR() => _ = Assert.Throws<ArgumentNullException>(() =>
                                                             {
                                                                 _ = new DeleteBrokenCoversHandler(null);
                                                             });

    /// <summary>
    /// Runs the action against the main realm, so a test can add or change records before the
    /// handler acts.
    /// </summary>
    private void RealmConfigure(Action<Realm> action)
    {
        action(_realm);
    }

    private void KindleRealmConfigure(Action<Realm> action)
    {
        action(_kindleRealm);
    }
}
