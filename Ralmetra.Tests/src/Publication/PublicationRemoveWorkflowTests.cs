/*
 * Installs a container holding a real realm factory over a fake realm configuration, plus loose
 * mocks of the remove repository, playback, publication file and viewer state services, as the
 * global container before each test. A realm is opened from the factory and disposed in TearDown.
 * The test checks that the remove workflow constructor rejects a null container. CreatePublication
 * builds publication mocks with a given local id.
 */
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Player;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Tests.Utils;
using NUnit.Framework;
using Moq;
using Realms;
using Ralmetra.Viewer;

namespace Ralmetra.Tests.Publication;

[TestFixture]
public class PublicationRemoveWorkflowTests
{
    private IContainer _container = null!;
    private IRealmFactory _realmFactory = null!;
    private Realm _realm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;
    private Mock<IPublicationRemoveRepository> _publicationRemoveRepository = null!;
    private Mock<IRalmetraPlaybackService> _ralmetraPlaybackService = null!;
    private Mock<IPublicationFileService> _publicationFileService = null!;
    private Mock<IViewerStateService> _viewerStateService = null!;

    [SetUp]
    public void SetUp()
    {
        _fakeRealmConfig = new FakeRealmConfig();
        // The factory is created before the container so it can be registered as a constant below.
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);

        _publicationRemoveRepository = new Mock<IPublicationRemoveRepository>(MockBehavior.Loose);
        _ralmetraPlaybackService = new Mock<IRalmetraPlaybackService>(MockBehavior.Loose);
        _publicationFileService = new Mock<IPublicationFileService>(MockBehavior.Loose);
        _viewerStateService = new Mock<IViewerStateService>(MockBehavior.Loose);

        _container = new DryIocAdapter();
        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_publicationRemoveRepository.Object);
        _container.RegisterConstant(_ralmetraPlaybackService.Object);
        _container.RegisterConstant(_publicationFileService.Object);
        _container.RegisterConstant(_viewerStateService.Object);

        // Installed once all five registrations are done, so the global container already holds
        // them.
        IoCContainer.ConfigureContainer(_container);

        // Opened only after the container is configured, and disposed before the fake
        // configuration in TearDown.
        _realm = _realmFactory.GetInstance();
    }

    [TearDown]
    public void TearDown()
    {
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void Constructor_ContainerIsNull_ThrowsArgumentNullException()
    {
        // Arrange
        // Act & Assert
        Assert.Throws<ArgumentNullException>(() =>
        {
            // ReSharper disable once ObjectCreationAsStatement
            new Ralmetra.Publication.PublicationRemoveWorkflow(null!);
        });
    }

    /// <summary>
    /// Returns the mock itself rather than its Object, so callers can add setups or verify calls
    /// before using it.
    /// </summary>
    private static Mock<IPublication> CreatePublication(Guid localId)
    {
        var mock = new Mock<IPublication>(MockBehavior.Loose);
        // Every publication built here has remote id 100, so only LocalId tells two of them apart.
        mock.SetupGet(x => x.RemoteId).Returns(100);
        mock.SetupGet(x => x.LocalId).Returns(localId);
        return mock;
    }
}
