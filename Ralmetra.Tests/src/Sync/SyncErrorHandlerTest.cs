/*
 * Tests a sync error handler built from a container of mocks, checking how it reacts to error
 * events published on the main sync event hub and on the Kindle sync event hub. SetUp gives each
 * test fresh mocks and a new container. Each test then sets up the dialog result, builds the
 * handler, publishes one error event and verifies a single call. In these tests an
 * unauthorized-access error leads to a storage-permission check, and a wrong-password error shows
 * a dialog. A left-button result from that dialog then leads to a full sync request and a
 * right-button result to a logout.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Navigation;
using Ralmetra.Sync;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Sync;

/// <summary>
/// NUnit runs SetUp before each test, so no mock setup or Verify count carries from one test to the
/// next.
/// </summary>
[TestFixture]
public class SyncErrorHandlerTest
{
    /// <summary>
    /// The immediate provider runs scheduled work on the calling thread, so a published event is
    /// handled before Publish returns.
    /// </summary>
    private readonly IScheduleProvider? _schedule = ImmediateScheduleProvider.Instance;
    private Mock<IDialogService> _dialogService;
    private Mock<IRalmetraDialogService> _ralmetraDialogService;
    private Mock<ISyncRequestController> _syncRequestController;
    private Mock<IUserManager> _userManager;
    private Mock<IAppNavigationService> _navigationService;
    private Mock<IPermissionHandler> _permissionHandler;
    private Mock<IRealmFactory> _realmFactory;
    /// <summary>
    /// This mock is never registered in the container, so the handler cannot resolve it from there;
    /// it is reached only through WithUnlimitedInfoRepository.
    /// </summary>
    private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;

    private IContainer _container;

    [SetUp]
    public void SetUp()
    {
        // Called in every SetUp because this fixture holds its own scheduler field; it makes the
        // handler's reactions synchronous, so Verify can run right after Publish.
        System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);

        _dialogService = new Mock<IDialogService>();
        // SetupAllProperties makes each property on the mock keep whatever value is assigned to
        // it, rather than always returning a default.
        _dialogService.SetupAllProperties();
        
        _ralmetraDialogService = new Mock<IRalmetraDialogService>();
        _ralmetraDialogService.SetupAllProperties();
        
        _syncRequestController = new Mock<ISyncRequestController>();
        _syncRequestController.SetupAllProperties();
        
        _userManager = new Mock<IUserManager>();
        _userManager.SetupAllProperties();
        
        _navigationService = new Mock<IAppNavigationService>();
        _navigationService.SetupAllProperties();
        // The log out goes back to the welcome page.
        _navigationService.Setup(n => n.ResetNavigationStack(It.IsAny<string>())).Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));
        
        _permissionHandler = new Mock<IPermissionHandler>();
        _permissionHandler.SetupAllProperties();
        
        // The realm factory and repository mocks do not call SetupAllProperties; only the realm
        // factory is put into the container.
        _realmFactory = new Mock<IRealmFactory>();
        
        _unlimitedInfoRepository = new Mock<IUnlimitedInfoRepository>();
        
        
        _container = new DryIocAdapter();

        _container.RegisterConstant(_dialogService.Object);
        _container.RegisterConstant(_ralmetraDialogService.Object);
        _container.RegisterConstant(_syncRequestController.Object);
        _container.RegisterConstant(_userManager.Object);
        _container.RegisterConstant(_navigationService.Object);
        _container.RegisterConstant(_permissionHandler.Object);
        _container.RegisterConstant(_realmFactory.Object);
        // A SyncRequestedStream that never emits means that anything subscribing to sync requests
        // receives none during these tests.
        _container.RegisterConstant(Mock.Of<ISyncRequestService>(x => x.SyncRequestedStream == Observable.Never<SyncRequest>()));
        
        // The mocks are registered first and the container is configured afterwards, so the
        // handler resolves these mocks from it.
        IoCContainer.ConfigureContainer(_container);
    }
    
    [Test]
    public void Ctor_ShouldThrowArgumentNullException_WhenContainerIsNull()
    {
        // A null container is rejected at construction, before any event subscription is made.
        Assert.Throws<ArgumentNullException>(() =>
        {
            _ = new SyncErrorHandler(null);
        });
    }

    [Test]
    public void When_UnauthorizedAccessError_Occured_Service_Should_Check_Storage_Permission()
    {
        // A completed Task with true lets the handler await the permission check without waiting.
        _permissionHandler
            .Setup(handler => handler.CheckStoragePermission())
            .Returns(Task.FromResult(true));
        
        // The handler is disposed at the end of the test so its event subscriptions do not carry
        // over into later tests and react twice to their events.
        using var _ = new SyncErrorHandler(_container);
        
        SynchronizeEvents.UnauthorizedAccessError.Publish();
        
        // Times.Once also fails if the single event caused two checks.
        _permissionHandler.Verify(handler => handler.CheckStoragePermission(), Times.Once);
    }

    [Test]
    public void When_WrongPasswordError_Occured_Service_Should_Show_Dialog()
    {
        // A left-button result from the wrong-password dialog is taken as the update choice, which
        // leads to a sync request.
        _ralmetraDialogService
            .Setup(service => service.ShowWrongPasswordDialog())
            .Returns(Observable.Return(PasswordActionResult.LeftButtonAction));
        
        // RequestSyncAll is given a return value so the Update path has a Guid to work with and
        // does not get Moq's default.
        _syncRequestController
            .Setup(service => service.RequestSyncAll())
            .Returns(Guid.NewGuid());
        
        using var _ = new SyncErrorHandler(_container);
        
        SynchronizeEvents.WrongPasswordError.Publish();
        
        // Only the dialog call is checked here, even though the left-button result also triggers
        // the sync request tested next.
        _ralmetraDialogService.Verify(service => service.ShowWrongPasswordDialog(), Times.Once);
    }

    [Test]
    public void When_WrongPassword_Returns_Update_Result_RequestSyncAll_Should_Be_Invoked()
    {
        _ralmetraDialogService
            .Setup(service => service.ShowWrongPasswordDialog())
            .Returns(Observable.Return(PasswordActionResult.LeftButtonAction));
        
        _syncRequestController
            .Setup(service => service.RequestSyncAll())
            .Returns(Guid.NewGuid());
        
        using var _ = new SyncErrorHandler(_container);
        
        SynchronizeEvents.WrongPasswordError.Publish();
        
        // One event with a left-button result must lead to exactly one full sync request.
        _syncRequestController.Verify(service => service.RequestSyncAll(), Times.Once);
    }

    [Test]
    public void When_WrongPasswordDialog_Returns_Logout_Result_Logout_Should_Be_Invoked()
    {
        // A right-button result is taken as the logout choice.
        _ralmetraDialogService
            .Setup(service => service.ShowWrongPasswordDialog())
            .Returns(Observable.Return(PasswordActionResult.RightButtonAction));
        
        // Logout reports success as Some(Unit), so the handler goes on to the navigation reset set
        // up in SetUp.
        _userManager
            .Setup(service => service.Logout())
            .Returns(Observable.Return(Option.Some<Unit, LogoutError>(Unit.Default)));
        
        using var _ = new SyncErrorHandler(_container);
        
        SynchronizeEvents.WrongPasswordError.Publish();
        
        // Only the logout call is checked; the RequestSyncAll setup is left out because the
        // right-button path is not expected to use it.
        _userManager.Verify(service => service.Logout(), Times.Once);
    }

    [Test]
    public void KindleSyncEventsWrongPasswordError_ShouldShowWrongPasswordDialog()
    {
        _ralmetraDialogService
            .Setup(service => service.ShowWrongPasswordDialog())
            .Returns(Observable.Return(PasswordActionResult.LeftButtonAction));
        
        // The Guid is not checked; it only gives RequestSyncAll a defined result on the
        // left-button path.
        _syncRequestController
            .Setup(service => service.RequestSyncAll())
            .Returns(Guid.NewGuid());
        
        using var _ = new SyncErrorHandler(_container);
        
        // Device-sync events from a separate event hub must drive the same wrong-password dialog
        // as the main sync events.
        Ralmetra.Kindle.Sync.Events.KindleSyncEvents.WrongPasswordError.Publish();
        
        _ralmetraDialogService.Verify(service => service.ShowWrongPasswordDialog(), Times.Once);
    }

    [Test]
    public void KindleSyncEventsWrongPasswordError_ShouldRequestSyncAll_WhenLeftButtonActionWasReturnedFromDialog()
    {
        _ralmetraDialogService
            .Setup(service => service.ShowWrongPasswordDialog())
            .Returns(Observable.Return(PasswordActionResult.LeftButtonAction));
        
        _syncRequestController
            .Setup(service => service.RequestSyncAll())
            .Returns(Guid.NewGuid());
        
        using var _ = new SyncErrorHandler(_container);
        
        Ralmetra.Kindle.Sync.Events.KindleSyncEvents.WrongPasswordError.Publish();
        
        // This matches the main-hub test above, so both hubs share the same left-button handling.
        _syncRequestController.Verify(service => service.RequestSyncAll(), Times.Once);
    }

    [Test]
    public void KindleSyncEventsWrongPasswordError_ShouldCallLogout_WhenRightButtonActionWasReturnedFromDialog()
    {
        _ralmetraDialogService
            .Setup(service => service.ShowWrongPasswordDialog())
            .Returns(Observable.Return(PasswordActionResult.RightButtonAction));
        
        _userManager
            .Setup(service => service.Logout())
            .Returns(Observable.Return(Option.Some<Unit, LogoutError>(Unit.Default)));
        
        using var _ = new SyncErrorHandler(_container);
        
        Ralmetra.Kindle.Sync.Events.KindleSyncEvents.WrongPasswordError.Publish();
        
        // One Kindle wrong-password event with a right-button result must log out exactly once.
        _userManager.Verify(service => service.Logout(), Times.Once);
    }
    
    /// <summary>
    /// Passes the repository mock's object to the callback. Because SetUp gives it no setups, any
    /// member the callback uses returns Moq's default value unless a setup is added first.
    /// </summary>
    private void WithUnlimitedInfoRepository(Action<IUnlimitedInfoRepository> action)
    {
        action(_unlimitedInfoRepository.Object);
    }
}
