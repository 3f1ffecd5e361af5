/*
 * Tests ViewerDownloadService in two ways. One test checks the null guards on its constructors
 * through NullGuardUtils. The other sets the network permission handler to answer
 * NotAllowedNetwork for any id, subscribes to DownloadEbook and asserts that the error callback
 * ran.
 */
using System;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer;
using Moq;
using NUnit.Framework;
using Optional;


namespace Ralmetra.Tests.Viewer;

[TestFixture]
public class ViewerDownloadServiceTests
{
    private Mock<IRealmFactory> _realmFactory;
    private Mock<INetworkDownloadPermissionHandler> _networkDownloadPermissionHandler;
    private Mock<IPublicationDownloadService> _downloadService;
    private Mock<IPublicationRepository> _publicationRepository;

    [Test]
    public void VerifyThatEbookNotOwnedServiceHasNullGuards()
    {
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(ViewerDownloadService));
    }

    [Test]
    public void DownloadEbook_PushError_UserIsUnableToDownloadBookOnCurrentNetwork()
    {
        _networkDownloadPermissionHandler
            .Setup(x => x.CheckNetworkPermission(It.IsAny<Guid>()))
            .Returns(NetworkPermissionState.NotAllowedNetwork);

        var sut = CreateSut();

        var hasError = false;

        sut.DownloadEbook(Guid.NewGuid())
            .Subscribe(ActionExtensions.NoOp(), _ => hasError = true);

        Assert.IsTrue(hasError);
    }

    private ViewerDownloadService CreateSut()
    {
        // Passes the permission handler, the download service and the realm factory mocks in the
        // constructor's parameter order.
        return new ViewerDownloadService(
            _networkDownloadPermissionHandler.Object,
            _downloadService.Object,
            _realmFactory.Object
        );
    }
}
