/*
 * Unit tests for MainScreenItemViewModel, run through a small concrete subclass and a global IoC
 * container whose registrations return Moq mocks. Setup builds fresh mocks, a Realm from a fake
 * configuration and the container before each test. Each test then adjusts only the mock answers
 * it cares about. Every event test follows the same order: create the view model, call
 * OnNavigatedTo, publish a USB attach or detach event, call OnSleep, and then verify which
 * settings, dialog, navigation and detector members were called and how often.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events.Shelf;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Kindle.Events;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Moq;
using NUnit.Framework;
using Optional;
using Prism.Navigation;
using Realms;
using NavigationParameters = Prism.Navigation.NavigationParameters;
using IContainer = Ralmetra.Mobile.IoC.IContainer;
using IoCContainer = Ralmetra.Mobile.IoC.IoCContainer;

namespace Ralmetra.Tests.ViewModels;

[TestFixture]
public class MainScreenItemViewModelTests
{
    /// <summary>
    /// Sent with every USB event. The detector stub matches any int, so the tests do not depend on
    /// this particular value.
    /// </summary>
    private const int VendorId = 1;

    private IContainer _container;
    private Mock<IMainScreenTabsController> _tabsController;
    private Mock<IKindleAvailabilityService> _kindleAvailabilityService;
    private Mock<IKindleDeviceDetector> _kindleDeviceDetector;
    private Mock<IRalmetraDialogService> _dialogService;
    private Mock<IAppNavigationService> _navigationService;
    private Mock<IOnBoardingService> _onBoardingService;
    private Mock<IRealmFactory> _realmFactory;
    /// <summary>
    /// Realm opened in Setup from its own factory. It is the only Realm that TearDown disposes.
    /// </summary>
    private Realm _inMemoryRealm;
    private Mock<ISettingsRepository> _settingsRepository;
    private Mock<IAccountSettings> _accountSettings;

    [SetUp]
    public void Setup()
    {
        // Installs the immediate schedule provider before any view model builds its pipelines. The
        // tests verify right after publishing, with no waiting, so they rely on the handlers
        // having already run.
        System.Reactive.Linq.ObservableExtensions.Init(ImmediateScheduleProvider.Instance, true);

        _tabsController = new Mock<IMainScreenTabsController>();
        _kindleAvailabilityService = new Mock<IKindleAvailabilityService>();
        _kindleDeviceDetector = new Mock<IKindleDeviceDetector>();
        _dialogService = new Mock<IRalmetraDialogService>();
        _navigationService = new Mock<IAppNavigationService>();
        _onBoardingService = new Mock<IOnBoardingService>();
        _realmFactory = new Mock<IRealmFactory>();
        _settingsRepository = new Mock<ISettingsRepository>();
        _accountSettings = new Mock<IAccountSettings>();

        var realmConfig = new FakeRealmConfig();
        var realmFactoryEmpty = RealmFactory.Create(realmConfig);
        _inMemoryRealm = realmFactoryEmpty.GetInstance();

        // Returns is given a value rather than a lambda, so Realm.GetInstance runs once here and
        // every GetInstance call on the mock hands back that same Realm. SetupDb later replaces
        // this answer.
        _realmFactory
            .Setup(x => x.GetInstance())
            .Returns(Realm.GetInstance(realmConfig.RealmConfiguration));

        // Default answer so Account is never null unless a test calls SetupAccountSettings with
        // hasAccountSettings false.
        _settingsRepository.Setup(x => x.Account).Returns(_accountSettings.Object);

        _container = new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter();

        // Each factory returns the same mock object for the whole test. Setups added to a mock
        // after registration are still seen by the view model.
        _container.RegisterType<IMainScreenTabsController>(() => _tabsController.Object);
        _container.RegisterType<IKindleAvailabilityService>(() => _kindleAvailabilityService.Object);
        _container.RegisterType<IKindleDeviceDetector>(() => _kindleDeviceDetector.Object);
        _container.RegisterType<IOnBoardingService>(() => _onBoardingService.Object);

        _container.RegisterType<IRalmetraDialogService>(() => _dialogService.Object);
        _container.RegisterType<IAppNavigationService>(() => _navigationService.Object);
        _container.RegisterType<IRealmFactory>(() => _realmFactory.Object);
        _container.RegisterType<ISettingsRepository>(() => _settingsRepository.Object);

        // Makes this container the global one that CreateSut reads through IoCContainer.Instance,
        // so it must run before any view model is created.
        IoCContainer.ConfigureContainer(_container);

        // Init comes before WaitForInit, which waits for that initialisation to finish before the
        // test body runs.
        RealmHolder.Init();
        RealmHolder.WaitForInit();
    }
    
    [TearDown]
    public void TearDown()
    {
        _inMemoryRealm.Dispose();
    }
    
    [Test]
    public void Ctor_ShouldThrowAnArgumentNullException_WhenArgumentIsNull()
    {
        Assert.Throws<ArgumentNullException>(() =>
        {
            // A null container must be rejected in the base constructor, because the subclass
            // constructor only forwards it.
            _ = new FakeMainScreenItemViewModel(null);
        });
    }

    [Test]
    public void DeviceAttachedEvent_ShouldNotNavigateToKindleConfiguration_WhenDeviceIsNotAttached()
    {
        SetupDb();
        SetupAccountSettings();

        _dialogService
            .Setup(x => x.CanConfigureKindleDialogBeOpened())
            .Returns(true);

        _navigationService
            .Setup(x => x.WaitToRemoveAllPopups(It.IsAny<CancellationToken>()))
            .Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));

        _kindleAvailabilityService
            .Setup(x => x.IsSupportedMobileOs())
            .Returns(true);

        // The vendor id is valid but no device is attached. The expected counts show that the
        // dialog check still runs once, while the settings repository is neither read nor written.
        SetupDeviceDetector(isValidVendorId: true, isDeviceAttached: false);

        var sut = CreateSut();
        // Publishing only after OnNavigatedTo matters: the tests expect the event to be handled
        // between this call and OnSleep.
        sut.OnNavigatedTo(new NavigationParameters());

        UsbEvents.DeviceAttached.Publish(VendorId);

        sut.OnSleep();

        Assert.Multiple(() =>
        {
            _settingsRepository.Verify(x => x.SetTryToShowKindleAlertDialog(It.IsAny<bool>()), Times.Never);
            _settingsRepository.Verify(x => x.TryToShowKindleAlertDialog(), Times.Never);
            _dialogService.Verify(x => x.CanConfigureKindleDialogBeOpened(), Times.Once);
        });
    }

    [Test]
    public void DeviceAttachedEvent_ShouldSetTryToShowKindleAlertDialogAsFalse_WhenAccountSettingsSettingsIsDisabledKindleDeviceNotFoundAlert()
    {
        SetupDb();
        SetupAccountSettings(isKindleDeviceNotFoundAlertEnabled: false);

        _dialogService
            .Setup(x => x.CanConfigureKindleDialogBeOpened())
            .Returns(true);

        _navigationService
            .Setup(x => x.WaitToRemoveAllPopups(It.IsAny<CancellationToken>()))
            .Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));

        _kindleAvailabilityService
            .Setup(x => x.IsSupportedMobileOs())
            .Returns(true);

        // With account settings present and the alert turned off, the flag is expected to be
        // written as false once and never read.
        SetupDeviceDetector(isValidVendorId: true, isDeviceAttached: true);

        var sut = CreateSut();
        sut.OnNavigatedTo(new NavigationParameters());

        UsbEvents.DeviceAttached.Publish(VendorId);

        sut.OnSleep();

        Assert.Multiple(() =>
        {
            _settingsRepository.Verify(x => x.SetTryToShowKindleAlertDialog(false), Times.Once);
            _settingsRepository.Verify(x => x.TryToShowKindleAlertDialog(), Times.Never);
            _dialogService.Verify(x => x.CanConfigureKindleDialogBeOpened(), Times.Once);
        });
    }

    [Test]
    public void DeviceAttachedEvent_ShouldSetTryToShowKindleAlertDialogAsFalse_WhenAccountSettingsSettingsIsEnabledKindleDeviceNotFoundAlert()
    {
        SetupDb();
        SetupAccountSettings();

        _dialogService
            .Setup(x => x.CanConfigureKindleDialogBeOpened())
            .Returns(true);

        _navigationService
            .Setup(x => x.WaitToRemoveAllPopups(It.IsAny<CancellationToken>()))
            .Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));

        _kindleAvailabilityService
            .Setup(x => x.IsSupportedMobileOs())
            .Returns(true);

        // Differs from the previous test only in the alert flag, which is left at its default of
        // true, and expects the same single write of false.
        SetupDeviceDetector(isValidVendorId: true, isDeviceAttached: true);

        var sut = CreateSut();
        sut.OnNavigatedTo(new NavigationParameters());

        UsbEvents.DeviceAttached.Publish(VendorId);

        sut.OnSleep();

        Assert.Multiple(() =>
        {
            _settingsRepository.Verify(x => x.SetTryToShowKindleAlertDialog(false), Times.Once);
            _settingsRepository.Verify(x => x.TryToShowKindleAlertDialog(), Times.Never);
            _dialogService.Verify(x => x.CanConfigureKindleDialogBeOpened(), Times.Once);
        });
    }

    [Test]
    public void DeviceAttachedEvent_ShouldNotSetTryToShowKindleAlertDialogAsFalse_WhenAccountSettingsSettingsIsDisabledKindleDeviceNUllAccountSettings()
    {
        // Account settings are null here, so the handler takes the path that reads
        // TryToShowKindleAlertDialog instead of writing it.
        SetupDb();
        SetupAccountSettings(hasAccountSettings: false);

        _dialogService
            .Setup(x => x.CanConfigureKindleDialogBeOpened())
            .Returns(true);

        _navigationService
            .Setup(x => x.WaitToRemoveAllPopups(It.IsAny<CancellationToken>()))
            .Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));

        _kindleAvailabilityService
            .Setup(x => x.IsSupportedMobileOs())
            .Returns(true);

        SetupDeviceDetector(isValidVendorId: true, isDeviceAttached: true);

        var sut = CreateSut();
        sut.OnNavigatedTo(new NavigationParameters());

        UsbEvents.DeviceAttached.Publish(VendorId);

        sut.OnSleep();

        Assert.Multiple(() =>
        {
            _settingsRepository.Verify(x => x.SetTryToShowKindleAlertDialog(It.IsAny<bool>()), Times.Never);
            _settingsRepository.Verify(x => x.TryToShowKindleAlertDialog(), Times.Once);
            _dialogService.Verify(x => x.CanConfigureKindleDialogBeOpened(), Times.Once);
        });
    }

    [Test]
    public void DeviceDetached_ShouldPublishCloseConfigMessageRequestedEvent_WhenVendorIdIsForKindle()
    {
        _kindleAvailabilityService
            .Setup(x => x.IsSupportedMobileOs())
            .Returns(true);

        SetupDeviceDetector(isValidVendorId: true, isDeviceAttached: true);

        var wasPublished = false;

        // Subscribed before the view model exists, so a publish made while the detach event is
        // handled is caught. Take(1) ends the subscription after the first event.
        EventsHub
            .EventsStream<KindleEvents.CloseConfigMessageRequested>()
            .Take(1)
            .Subscribe(_ => wasPublished = true);

        var sut = CreateSut();
        sut.OnNavigatedTo(new NavigationParameters());

        UsbEvents.DeviceDetached.Publish(VendorId);

        sut.OnSleep();

        // The vendor check must run exactly once per detach event, whatever it returns.
        _kindleDeviceDetector
            .Verify(
                x => x.IsValidVendorId(It.IsAny<int>()),
                Times.Once);

        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void DeviceDetached_ShouldNotPublishCloseConfigMessageRequestedEvent_WhenVendorIdIsNotForKindle()
    {
        _kindleAvailabilityService
            .Setup(x => x.IsSupportedMobileOs())
            .Returns(true);

        // The vendor check returns false here, so no close request should reach the events hub.
        SetupDeviceDetector(isValidVendorId: false, isDeviceAttached: true);

        var wasPublished = false;

        EventsHub
            .EventsStream<KindleEvents.CloseConfigMessageRequested>()
            .Take(1)
            .Subscribe(_ => wasPublished = true);

        var sut = CreateSut();
        sut.OnNavigatedTo(new NavigationParameters());

        UsbEvents.DeviceDetached.Publish(VendorId);

        sut.OnSleep();

        _kindleDeviceDetector
            .Verify(
                x => x.IsValidVendorId(It.IsAny<int>()),
                Times.Once);

        Assert.IsFalse(wasPublished);
    }

    [Test]
    public void DeviceAttachedEvent_ShouldNotCallWaitToRemoveAllPopups_WhenCanConfigureKindleDialogBeOpenedReturnsFalse()
    {
        _dialogService
            .Setup(x => x.CanConfigureKindleDialogBeOpened())
            .Returns(false);

        // Neither the database nor the account settings are set up, because the expected path
        // stops once the dialog check returns false.
        SetupDeviceDetector(isValidVendorId: true, isDeviceAttached: true);

        _kindleAvailabilityService
            .Setup(x => x.IsSupportedMobileOs())
            .Returns(true);

        var sut = CreateSut();
        sut.OnNavigatedTo(new NavigationParameters());

        UsbEvents.DeviceAttached.Publish(VendorId);

        sut.OnSleep();

        Assert.Multiple(() =>
        {
            _dialogService.Verify(x => x.CanConfigureKindleDialogBeOpened(), Times.Once);
            _navigationService.Verify(x => x.WaitToRemoveAllPopups(It.IsAny<CancellationToken>()), Times.Never);
        });
    }

    /// <summary>
    /// Overrides the GetInstance answer from Setup with a Realm from a new fake configuration. Moq
    /// uses the most recent setup.
    /// </summary>
    private void SetupDb()
    {
        _realmFactory
            .Setup(x => x.GetInstance())
            .Returns(Realm.GetInstance(new FakeRealmConfig().RealmConfiguration));
    }

    /// <summary>
    /// With hasAccountSettings false, Account returns null, so the alert flag configured just above
    /// can no longer be reached through the repository.
    /// </summary>
    private void SetupAccountSettings(bool isKindleDeviceNotFoundAlertEnabled = true, bool hasAccountSettings = true)
    {
        _accountSettings
            .Setup(x => x.IsKindleDeviceNotFoundAlert)
            .Returns(isKindleDeviceNotFoundAlertEnabled);

        _settingsRepository
            .Setup(x => x.Account)
            .Returns(hasAccountSettings ? _accountSettings.Object : null);
    }

    /// <summary>
    /// Both answers apply to every call, and IsValidVendorId gives the same result for any vendor
    /// id.
    /// </summary>
    private void SetupDeviceDetector(bool isValidVendorId, bool isDeviceAttached)
    {
        _kindleDeviceDetector
            .Setup(x => x.IsValidVendorId(It.IsAny<int>()))
            .Returns(isValidVendorId);

        _kindleDeviceDetector
            .Setup(x => x.IsDeviceAttached())
            .Returns(isDeviceAttached);
    }

    private static FakeMainScreenItemViewModel CreateSut()
    {
        // Resolves through the global container, so it only works after Setup has called
        // ConfigureContainer.
        return new FakeMainScreenItemViewModel(IoCContainer.Instance);
    }

    /// <summary>
    /// Runs the given action against the mocked repository object, which is the one the view model
    /// resolves.
    /// </summary>
    private void WithSettings(Action<ISettingsRepository> action)
    {
        action.Invoke(_settingsRepository.Object);
    }

    private bool GetSetting(Func<ISettingsRepository, bool> func)
    {
        return func.Invoke(_settingsRepository.Object);
    }

    /// <summary>
    /// Concrete subclass so the abstract base can be constructed. Tab has no setter and stays at
    /// the default MainScreenTab value.
    /// </summary>
    private class FakeMainScreenItemViewModel : MainScreenItemViewModel
    {
        public FakeMainScreenItemViewModel(IContainer container) : base(container)
        {
        }

        protected override MainScreenTab Tab { get; }

        public override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
