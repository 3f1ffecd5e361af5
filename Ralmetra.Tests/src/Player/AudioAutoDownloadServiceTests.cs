/*
 * Sets up a dependency container that holds loose mocks of the network download permission
 * handler, playback service, audio download service and realm factory, and installs it as the
 * global container. It then checks that the auto-download service constructor rejects a null
 * container. SetUp runs before each test, so every test gets new mocks and a new container. The
 * mocks are kept in fields so a test can configure or verify them.
 */
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Handlers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Player;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using NUnit.Framework;
using Moq;
using Ralmetra.Mobile.Db.DataAccess;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Player;

[TestFixture]
public class AudioAutoDownloadServiceTests
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private Mock<INetworkDownloadPermissionHandler> _networkDownloadPermissionHandler  = null!;
    private Mock<IRalmetraPlaybackService> _ralmetraPlaybackService = null!;
    private Mock<IAudioDownloadService> _audioDownloadService = null!;
    private Mock<IRealmFactory> _realmFactory = null!;
    private IContainer _container = null!;

    [SetUp]
    public void SetUp()
    {
        // The shared immediate schedule provider is initialised first, before the container and
        // mocks are built, and again before every test.
        _schedule.Init();

        _container = new DryIocAdapter();

        // Loose mocks return default values for any member that has no setup, so the service can
        // be built without configuring each member.
        _networkDownloadPermissionHandler = new Mock<INetworkDownloadPermissionHandler>(MockBehavior.Loose);
        _ralmetraPlaybackService = new Mock<IRalmetraPlaybackService>(MockBehavior.Loose);
        _audioDownloadService = new Mock<IAudioDownloadService>(MockBehavior.Loose);
        _realmFactory = new Mock<IRealmFactory>(MockBehavior.Loose);

        // Registered as constants, so every resolve returns the same mock object that the matching
        // field points to.
        _container.RegisterConstant(_networkDownloadPermissionHandler.Object);
        _container.RegisterConstant(_ralmetraPlaybackService.Object);
        _container.RegisterConstant(_audioDownloadService.Object);
        _container.RegisterConstant(_realmFactory.Object);

        // Installed after all four registrations, so the global container already holds the mocks
        // when it is set.
        IoCContainer.ConfigureContainer(_container);
    }

    /// <summary>
    /// Only the exception type is asserted, not its parameter name or message.
    /// </summary>
    [Test]
    public void Constructor_ContainerIsNull_ThrowsArgumentNullException()
    {
        // Arrange

        // Act & Assert
        Assert.Throws<ArgumentNullException>(() =>
        {
            // ReSharper disable once ObjectCreationAsStatement
            new AudioAutoDownloadService(null!);
        });
    }
}
