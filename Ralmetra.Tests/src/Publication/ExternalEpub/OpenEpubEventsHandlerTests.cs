/*
 * Builds a container of loose mocks for the permission, dialog, storage, playback and native
 * navigation services, installs it as the global container and initialises the shared
 * OpenEpubEventsHandler instance. This setup runs once in the constructor rather than per test,
 * because NUnit uses one fixture instance for all of its tests. The same mock objects therefore
 * live across tests, and TearDown resets their setups and recorded calls after each test.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Player;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.UI;
using NUnit.Framework;
using Moq;
using System.Reactive.Linq;
using Ralmetra.Publication.ExternalEpub;

namespace Ralmetra.Tests.Publication.ExternalEpub;

[TestFixture]
public class OpenEpubEventsHandlerTests
{
    /// <summary>
    /// A fixed path shared by the fixture's tests.
    /// </summary>
    private const string Path = "test.txt";
    private readonly Mock<IPermissionHandler> _permissionHandler;
    private readonly Mock<IDialogService> _dialogService;
    private readonly Mock<IExtendedStorageManager> _storageManager;
    private readonly Mock<IRalmetraPlaybackService> _playbackService;
    private readonly Mock<INativeNavigationService> _nativeNavigationService;
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    public OpenEpubEventsHandlerTests()
    {
        _schedule.Init();
        var container = new DryIocAdapter();
        // SetupAllProperties makes each property keep and return whatever value is assigned to it
        // instead of always returning a default.
        _permissionHandler = new Mock<IPermissionHandler>(MockBehavior.Loose).SetupAllProperties();
        _dialogService = new Mock<IDialogService>(MockBehavior.Loose).SetupAllProperties();
        _storageManager = new Mock<IExtendedStorageManager>(MockBehavior.Loose).SetupAllProperties();
        _playbackService = new Mock<IRalmetraPlaybackService>(MockBehavior.Loose).SetupAllProperties();
        _nativeNavigationService = new Mock<INativeNavigationService>(MockBehavior.Loose).SetupAllProperties();

        container.RegisterConstant(_permissionHandler.Object);
        container.RegisterConstant(_dialogService.Object);
        container.RegisterConstant(_storageManager.Object);
        container.RegisterConstant(_playbackService.Object);
        container.RegisterConstant(_nativeNavigationService.Object);

        IoCContainer.ConfigureContainer(container);

        // Init runs on the singleton only after the container is configured, so anything it
        // resolves comes from the mocks registered above.
        OpenEpubEventsHandler.Instance.Init();
    }

    /// <summary>
    /// Reset clears setups, property tracking and recorded invocations but keeps the same mock
    /// objects, which stay registered in the container.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        _permissionHandler.Reset();
        _dialogService.Reset();
        _storageManager.Reset();
        _playbackService.Reset();
        _nativeNavigationService.Reset();
    }
}
