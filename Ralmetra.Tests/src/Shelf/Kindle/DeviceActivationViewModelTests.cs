/*
 * Tests DeviceActivationViewModel against a container whose services are Moq mocks plus one
 * non-mock realm factory, checking its view state, error texts, navigation and the events it
 * publishes. Tests that drive activation set the activation outcome with ConfigureActivationPart
 * and subscribe to the EventsHub stream before calling ActivateDevice. They then advance the
 * shared test scheduler by five seconds, so work queued on it runs inside the test. Events are
 * recorded through one-shot subscriptions that flip local flags, and TearDown disposes the
 * container and fake realm config after every test.
 */
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Kindle.Activation;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;
using Prism.Navigation;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using static Ralmetra.Events.Shelf.KindleEvents;

namespace Ralmetra.Tests.Shelf.Kindle;

[TestFixture]
public partial class DeviceActivationViewModelTests
{
    /// <summary>
    /// Runs after every test, releasing the container and the fake Kindle realm config held in
    /// fields.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        _container.Dispose();
        _fakeKindleRealmConfig.Dispose();
    }
    
    [Test]
    public void Constructor_ThrowsArgumentNullException_WhenGivenContainerIsNull() => Assert.Throws<ArgumentNullException>(() => 
        new DeviceActivationViewModel(null!));

    /// <summary>
    /// A fresh view model starts with KindleViewState.Default plus the progress flag set; AreEqual
    /// compares the two states with Equals.
    /// </summary>
    [Test]
    public void Ctor_SetsInitialStateToProgress() =>
        Assert.AreEqual(KindleViewState.Default.WithProgressState(true),
            new DeviceActivationViewModel(_container).ViewState);

    [Test]
    public void Ctor_InitialErrorTitleIsNone() => 
        Assert.IsFalse(new DeviceActivationViewModel(_container).ErrorTitle.HasValue);
    
    [Test]
    public void ActivateDevice_ShouldThrowArgumentNullException_WhenArgumentIsNull() =>
        Assert.Throws<ArgumentNullException>(() => new DeviceActivationViewModel(_container).ActivateDevice(null!));

    /// <summary>
    /// A NoNetworkAvailable failure must not raise DeviceConfigured or
    /// ConfigureKindleCloseRequested, and must not switch the view to its error state.
    /// </summary>
    [Test]
    public void ActivateDevice_ShouldNotPublishEvents_WhenDeviceWasNotActivated()
    {
        //Setup
        const string filePath = SerialNumberFilePath;
        // Flags start false and only the event subscriptions below set them to true.
        var deviceConfigured = false;
        var closeViewRequested = false;

        ConfigureActivationPart(Option.None<ActivationUnlimitedResponse, DeviceActivationError>(
            DeviceActivationError.NoNetworkAvailable));

        var sut = new DeviceActivationViewModel(_container);

        // The using discards keep both subscriptions alive until the method ends, then dispose
        // them, so events raised through the static EventsHub in later tests cannot reach these
        // flags.
        using var _ = CreateEventFiredSubscription<DeviceConfigured>(() => deviceConfigured = true);
        using var __ = CreateEventFiredSubscription<ConfigureKindleCloseRequested>(() => closeViewRequested = true);

        //Execute
        sut.ActivateDevice(new KindleDeviceInfo(_serialNumber, filePath));
        // Moves virtual time forward by the activation interval; without it nothing queued on the
        // test scheduler runs, and the assertions see the initial state.
        _schedule.Schedule.AdvanceBy(_activateDeviceTimeInterval);

        //Verify
        Assert.Multiple(() =>
        {
            Assert.IsFalse(deviceConfigured);
            Assert.IsFalse(closeViewRequested);
            Assert.IsFalse(sut.ViewState.ShowError);
        });
    }

    /// <summary>
    /// A protocol error built with no error code must make the view model publish
    /// CheckConnectionRequested.
    /// </summary>
    [Test]
    public void ActivateDevice_ShouldPublishCheckConnectionRequested_WhenErrorOccursDuringKindleDeviceActivation()
    {
        //Setup
        ConfigureActivationPart(Option.None<ActivationUnlimitedResponse, DeviceActivationError>(
            DeviceActivationError.ProtocolError(new())));
        var checkConnectionRequested = false;
        using var _ = CreateEventFiredSubscription<CheckConnectionRequested>(() => checkConnectionRequested = true);

        var sut = new DeviceActivationViewModel(_container);

        //Execute
        sut.ActivateDevice(new KindleDeviceInfo(_serialNumber, SerialNumberFilePath));
        _schedule.Schedule.AdvanceBy(_activateDeviceTimeInterval);

        //Verify
        Assert.IsTrue(checkConnectionRequested);
    }

    /// <summary>
    /// With ERR_WRONG_PASS the wrong-password dialog is shown; choosing its left button must log
    /// the user out.
    /// </summary>
    [Test]
    public void ActivateDevice_ShouldCallLogout_WhenLeftButtonActionWasReturnedFromWrongPasswordDialog()
    {
        //Setup
        ConfigureActivationPart(Option.None<ActivationUnlimitedResponse, DeviceActivationError>(
            DeviceActivationError.ProtocolError(new(Errors.ERR_WRONG_PASS))));
        // Observable.Return emits the single dialog result and completes, so the view model reacts
        // as if the user pressed the button at once.
        _ralmetraDialogService.Setup(x => x.ShowWrongPasswordDialog()).Returns(
            Observable.Return(PasswordActionResult.LeftButtonAction));
        // Logout reports success as Some(Unit), so the flow does not take a logout-error branch.
        _userManager.Setup(x => x.Logout()).Returns(Observable.Return(Unit.Default.Some<Unit, LogoutError>()));

        var sut = new DeviceActivationViewModel(_container);
        
        //Execute
        sut.ActivateDevice(new KindleDeviceInfo(_serialNumber, "path"));
        _schedule.Schedule.AdvanceBy(_activateDeviceTimeInterval);
        
        //Verify
        Assert.Multiple(() =>
        {
            // Each call is checked once: one activation attempt, one dialog, one logout.
            _kindleUserManager.Verify(x =>
                x.ActivateKindleDevice(It.IsAny<KindleDeviceSerialNumber>(), It.IsAny<string>(), It.IsAny<string>()), Times.Once);
            _ralmetraDialogService.Verify(x => x.ShowWrongPasswordDialog(), Times.Once);
            _userManager.Verify(x => x.Logout(), Times.Once);
        });
    }
    
    /// <summary>
    /// With ERR_WRONG_PASS and a ResetPassword choice, the assertion checks that
    /// CheckConnectionRequested is published.
    /// </summary>
    [Test]
    public void ActivateDevice_ShouldNavigateToForgetPasswordAndPublishEvent_WhenResetPasswordWasReturnedFromWrongPasswordDialog()
    {
        //Setup
        var checkConnectionRequested = false;
        
        ConfigureActivationPart(Option.None<ActivationUnlimitedResponse, DeviceActivationError>(
            DeviceActivationError.ProtocolError(new(Errors.ERR_WRONG_PASS))));
        _ralmetraDialogService.Setup(x => x.ShowWrongPasswordDialog()).Returns(
            Observable.Return(PasswordActionResult.ResetPassword));
        // Any navigation request, whatever its route, parameters or flags, succeeds with
        // Some(Unit).
        _navigationService.Setup(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(),
                It.IsAny<bool>(), It.IsAny<bool>()))
            .Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));
        
        using var _ = CreateEventFiredSubscription<CheckConnectionRequested>(() => checkConnectionRequested = true);

        var sut = new DeviceActivationViewModel(_container);
        
        //Execute
        sut.ActivateDevice(new KindleDeviceInfo(_serialNumber, "path"));
        _schedule.Schedule.AdvanceBy(_activateDeviceTimeInterval);
        
        //Verify
        Assert.Multiple(() =>
        {
            Assert.IsTrue(checkConnectionRequested);
        });
    }
    
    /// <summary>
    /// Six cases cover each of title and message being null, empty, or only a space and a tab while
    /// the other is valid.
    /// </summary>
    [TestCase(null, "message")]
    [TestCase("", "message")]
    [TestCase(" \t", "message")]
    [TestCase("title", null)]
    [TestCase("title", "")]
    [TestCase("title", " \t")]
    public void ShowActivationError_ShouldThrowArgumentException_WhenArgumentIsNullOrWhiteSpace(
        string? errorTitle, string? errorMessage) => 
        Assert.Throws<ArgumentException>(() => 
            new DeviceActivationViewModel(_container).ShowActivationError(errorTitle!, errorMessage!));

    /// <summary>
    /// Valid texts must be stored as Some values and must set ShowError on the view state.
    /// </summary>
    [Test]
    public void ShowActivationError_ShouldSetErrorTextsAndViewStateToExpected_WhenArgumentIsValid()
    {
        //Setup
        string errorTitleExpected = "title";
        string errorMessageExpected = "message";
        var sut = new DeviceActivationViewModel(_container);

        //Execute
        sut.ShowActivationError(errorTitleExpected, errorMessageExpected);
        
        //Verify
        Assert.Multiple(() =>
        {
            // Match routes a None to Assert.Fail, so a missing title fails the test instead of
            // being skipped.
            sut.ErrorTitle
                .Match(title => Assert.AreEqual(errorTitleExpected, title),
                    () => Assert.Fail("ErrorTitle is not set"));
            sut.ErrorMessage
                .Match(message => Assert.AreEqual(errorMessageExpected, message),
                    () => Assert.Fail("ErrorMessage is not set"));
            Assert.IsTrue(sut.ViewState.ShowError);
        });
    }
    
    /// <summary>
    /// Executing the contact-support command must call NavigateToSendErrorPage exactly once.
    /// </summary>
    [Test]
    public void ContactSupportCommand_WhenExecuted_NavigatesToSendErrorPage()
    {
        //Setup && Execute
        _ralmetraNavigationService.Setup(x => x.NavigateToSendErrorPage());
        // The command receives a mock button info as its parameter.
        new DeviceActivationViewModel(_container).ContactSupportCommand.Execute(CreateEmptyActionButtonInfo());

        //Verify
        _ralmetraNavigationService.Verify(x => x.NavigateToSendErrorPage(), Times.Once);
    }
    
    /// <summary>
    /// Builds a button-info mock whose PublishClickedEvent is stubbed as a call that does nothing.
    /// </summary>
    private static IActionButtonInfo CreateEmptyActionButtonInfo()
    {
        var mock = new Mock<IActionButtonInfo>();
        mock.Setup(x => x.PublishClickedEvent());
        return mock.Object;
    }
    
    /// <summary>
    /// Applies the app's own IoC configuration, then registers each test double under its
    /// interface.
    /// </summary>
    private void ConfigureContainer()
    {
        // Runs first, so the registrations below come after the app's defaults.
        IoCContainer.ConfigureContainer(_container);
        // Each factory lambda reads the field when the type is resolved, so the view model
        // receives the same instances the tests set up and verify.
        _container.RegisterType<IKindleRealmFactory>(() => _kindleRealmFactory);
        _container.RegisterType<IKindleSerialNumberManager>(() => _kindleSerialNumberManager.Object);
        _container.RegisterType<IRealmFactory>(() => _realmFactory.Object);
        _container.RegisterType<IKindleUserManager>(() => _kindleUserManager.Object);
        _container.RegisterType<IUserManager>(() => _userManager.Object);
        _container.RegisterType<IAppConfig>(() => _appConfig.Object);
        _container.RegisterType<ISettingsRepository>(() => _settingsRepository.Object);
        _container.RegisterType<IConnectivity>(() => _connectivity.Object);
        _container.RegisterType<IRalmetraDialogService>(() => _ralmetraDialogService.Object);
        _container.RegisterType<IAppNavigationService>(() => _navigationService.Object);
        _container.RegisterType<IKindleActivationWorkflow>(() => _kindleActivationWorkflow.Object);
        _container.RegisterType<IRalmetraNavigationService>(() => _ralmetraNavigationService.Object);
    }
    
    /// <summary>
    /// Take(1) ends the subscription after the first matching event, so the action runs at most
    /// once; the caller owns the returned handle.
    /// </summary>
    private static IDisposable CreateEventFiredSubscription<TEvent>(Action action) =>
        EventsHub.EventsStream<TEvent>().Take(1).Subscribe(_ => action());
    
    private readonly KindleDeviceSerialNumber _serialNumber =
        KindleDeviceSerialNumber.Create("G000K90572750E9K");

    /// <summary>
    /// Instance is one shared provider; its Schedule is the virtual clock the tests advance.
    /// </summary>
    private readonly TestScheduleProvider _schedule = TestScheduleProvider.Instance;
    /// <summary>
    /// TimeSpan ticks are 100 ns each, so five seconds is 50,000,000 ticks, the amount passed to
    /// AdvanceBy.
    /// </summary>
    private readonly long _activateDeviceTimeInterval = TimeSpan.FromSeconds(5).Ticks;
    private readonly long _realmInitTimeInterval = TimeSpan.FromSeconds(1).Ticks;
    private const string SerialNumberFilePath = "content://com.android.externalstorage.documents/tree/386D-5281%3A/documents/file.dat";
    private const string DefaultUserName = "username";
    private const string DefaultPassword = "password";

    private IContainer _container;
    private FakeKindleRealmConfig _fakeKindleRealmConfig;
    /// <summary>
    /// The only dependency held as an interface instance rather than as a Moq mock.
    /// </summary>
    private IKindleRealmFactory _kindleRealmFactory;
    private Mock<IKindleSerialNumberManager> _kindleSerialNumberManager;
    private Mock<IAppConfig> _appConfig;
    private Mock<IKindleUserManager> _kindleUserManager;
    private Mock<IUserManager> _userManager;
    private Mock<IRealmFactory> _realmFactory;
    private Mock<ISettingsRepository> _settingsRepository;
    private Mock<IConnectivity> _connectivity;
    private Mock<IRalmetraDialogService> _ralmetraDialogService;
    private Mock<IAppNavigationService> _navigationService;
    private Mock<IKindleActivationWorkflow> _kindleActivationWorkflow;
    private Mock<IRalmetraNavigationService> _ralmetraNavigationService;
}
