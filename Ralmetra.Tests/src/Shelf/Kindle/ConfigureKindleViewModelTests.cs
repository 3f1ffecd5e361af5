/*
 * Unit tests for ConfigureKindleViewModel that check which child view is shown (ViewIndex) and the
 * step text (StepDescription) after construction, Initialize calls and published events. SetUp
 * builds a fresh DryIoc container and registers Moq mocks for every child view model and the realm
 * factory. Each test then gives the mocks empty streams and builds the view model from that
 * container. It drives the view model through static event Publish helpers, its CloseViewCommand,
 * or Initialize with navigation parameters. Destroy is called on every view model a test creates.
 */
using Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Kindle.AddKindleDevice;
using Ralmetra.Shelf.Kindle.Activation;
using Ralmetra.Shelf.Kindle.CheckConnection;
using Ralmetra.Shelf.Kindle.DeviceRecycle;
using Ralmetra.Shelf.Kindle.ConnectKindle;
using Ralmetra.Shelf.Kindle.PickDirectory;
using Ralmetra.Shelf.Kindle.SerialNumber;
using Ralmetra.Core.Utils.Client;
using Moq;
using NUnit.Framework;
using Prism.Navigation;
using System;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Shelf.Kindle;

[TestFixture]
public class ConfigureKindleViewModelTests
{
    /// <summary>
    /// Fixed serial number used only to build the KindleDeviceInfo values passed to
    /// Observable.Empty in SetupEmptyCtorStreams.
    /// </summary>
    private readonly KindleDeviceSerialNumber _serialNumber = KindleDeviceSerialNumber.Create("G000K90572750E9K");
    private const string DefaultDatFilePath = "/path/ralmetra_settings.dat";

    /// <summary>
    /// These fields are null until SetUp runs. NUnit reuses one fixture instance across its tests,
    /// so SetUp rebuilds all of them before each test and no mock setup leaks from one test into
    /// the next.
    /// </summary>
    private IContainer _container = null!;
    private Mock<IConnectKindleViewModel> _connectKindleViewModel = null!;
    private Mock<IPickDirectoryViewModel> _pickDirectoryViewModel = null!;
    private Mock<ISerialNumberViewModel> _serialNumberViewModel = null!;
    private Mock<IDeviceActivationViewModel> _deviceActivationViewModel = null!;
    private Mock<IDeviceRecycleViewModel> _deviceRecycleViewModel = null!;
    private Mock<ICheckConnectionViewModel> _checkConnectionViewModel = null!;
    private Mock<IAddKindleDeviceViewModel> _addKindleDeviceViewModel = null!;
    private Mock<IKindleRealmFactory> _kindleRealmFactory = null!;

    [SetUp]
    public void SetUp()
    {
        // Called before the container is built. Every test asserts directly after a Publish or
        // Execute call with no waiting, so the tests depend on that work finishing synchronously
        // under this provider.
        ImmediateScheduleProvider.Instance.Init(true);

        _container = new DryIocAdapter();
        _connectKindleViewModel = new Mock<IConnectKindleViewModel>(MockBehavior.Default);
        _pickDirectoryViewModel = new Mock<IPickDirectoryViewModel>(MockBehavior.Default);
        _serialNumberViewModel = new Mock<ISerialNumberViewModel>(MockBehavior.Default);
        _deviceActivationViewModel = new Mock<IDeviceActivationViewModel>(MockBehavior.Default);
        _deviceRecycleViewModel = new Mock<IDeviceRecycleViewModel>(MockBehavior.Default);
        // Dispose is set up explicitly only on the check-connection and device-recycle mocks.
        _deviceRecycleViewModel.Setup(x => x.Dispose());
        _checkConnectionViewModel = new Mock<ICheckConnectionViewModel>(MockBehavior.Default);
        _checkConnectionViewModel.Setup(x => x.Dispose());
        _addKindleDeviceViewModel = new Mock<IAddKindleDeviceViewModel>(MockBehavior.Default);
        _kindleRealmFactory = new Mock<IKindleRealmFactory>(MockBehavior.Default);

        ConfigureContainer();
    }

    private void ConfigureContainer()
    {
        // The application's own registrations are applied first, and the mock registrations below
        // are added after them.
        IoCContainer.ConfigureContainer(_container);

        // Each factory returns the same mock object on every resolve. Setups made on the mock
        // fields after registration, as in SetupEmptyCtorStreams, are therefore seen by the view
        // model the test builds.
        _container.RegisterType<IConnectKindleViewModel>(() => _connectKindleViewModel.Object);
        _container.RegisterType<IPickDirectoryViewModel>(() => _pickDirectoryViewModel.Object);
        _container.RegisterType<ISerialNumberViewModel>(() => _serialNumberViewModel.Object);
        _container.RegisterType<IDeviceActivationViewModel>(() => _deviceActivationViewModel.Object);
        _container.RegisterType<IDeviceRecycleViewModel>(() => _deviceRecycleViewModel.Object);
        _container.RegisterType<ICheckConnectionViewModel>(() => _checkConnectionViewModel.Object);
        _container.RegisterType<IKindleRealmFactory>(() => _kindleRealmFactory.Object);
        _container.RegisterType<IAddKindleDeviceViewModel>(() => _addKindleDeviceViewModel.Object);
    }

    /// <summary>
    /// Constructing with a null container must throw, before any stream setup is needed.
    /// </summary>
    [Test]
    public void Constructor_WhenGivenContainerIsNull_ThrowsArgumentNullException()
    {
        // Act & Assert
        Assert.Throws<ArgumentNullException>(() => new ConfigureKindleViewModel(null!));
    }

    [Test]
    public void Ctor_ShouldSetViewIndexToExpectedValue_WhenViewModelWasCreated()
    {
        // Arrange
        SetupEmptyCtorStreams();
        
        // Act
        var sut = new ConfigureKindleViewModel(_container);
        
        // Assert
        sut.Destroy();
        // A newly built view model starts on view index 0. The same value is expected again after
        // an empty or ConnectDevice Initialize.
        Assert.AreEqual(0, sut.ViewIndex);
    }

    [Test]
    public void CloseViewCommand_WhenExecuted_PublishesConfigureKindleCloseRequestedEvent()
    {
        // Arrange
        SetupEmptyCtorStreams();
        // The test subscribes to the static EventsHub stream after construction. Only events
        // published from then on can set the flag.
        var sut = new ConfigureKindleViewModel(_container);
        var wasEventPublished = false;
        
        // Act & Assert
        using (EventsHub.EventsStream<ConfigureKindleCloseRequested>()
                   .Take(1)
                   .Subscribe(_ => wasEventPublished = true))
        {
            // Take(1) ends the subscription after the first close event, and the using block
            // disposes it if none arrives. The flag must already be true by the assert inside the
            // block, so the event is published synchronously.
            sut.CloseViewCommand.Execute(null);
            
            sut.Destroy();
            
            Assert.IsTrue(wasEventPublished);
        }
    }

    [Test]
    public void EventNavigateToPickDirectoryRequested_SetViewIndexToExpectedValue()
    {
        // Arrange
        SetupEmptyCtorStreams();
        // Publishing NavigateToPickDirectoryRequested moves the view to index 1. The same index is
        // reached by Initialize with KindleSubMenuKind.PickDirectory.
        var sut = new ConfigureKindleViewModel(_container);

        // Act
        NavigateToPickDirectoryRequested.Publish();
        
        // Assert
        sut.Destroy();
        Assert.AreEqual(1, sut.ViewIndex);
    }

    /// <summary>
    /// All three NetworkRestoredKindleAction values lead to the same result, index 5 with empty
    /// step text. The action passed does not affect what is shown at this point.
    /// </summary>
    [TestCase(NetworkRestoredKindleAction.None)]
    [TestCase(NetworkRestoredKindleAction.NavigateToStep)]
    [TestCase(NetworkRestoredKindleAction.NavigateToHome)]
    public void CheckConnectionRequestedEvent_ShouldSetViewIndexToCheckConnectionViewWithNoStepDescription(NetworkRestoredKindleAction action)
    {
        // Arrange
        SetupEmptyCtorStreams();
        var sut = new ConfigureKindleViewModel(_container);
        
        // Act
        CheckConnectionRequested.Publish(action);
        
        // Assert
        sut.Destroy();
        Assert.Multiple(() =>
        {
            // Index 5 is the check-connection view. It is expected with no step description,
            // unlike index 0 and index 1, which both show step text.
            Assert.AreEqual(5, sut.ViewIndex);
            Assert.IsTrue(string.IsNullOrEmpty(sut.StepDescription));
        });
    }

    [Test]
    public void EventCreatorErrorOccured_ShouldClearStepDescriptionFromCtor_WhenHasOccured()
    {
        // Arrange
        SetupEmptyCtorStreams();
        var sut = new ConfigureKindleViewModel(_container);
        // This guard checks that the constructor sets non-empty step text. Without it, the later
        // empty check would pass even if the text had never been set.
        Assert.IsFalse(string.IsNullOrEmpty(sut.StepDescription));
        
        // Act
        CreatorErrorOccured.Publish();
        
        // Assert
        sut.Destroy();
        Assert.IsTrue(string.IsNullOrEmpty(sut.StepDescription));
    }

    [Test]
    public void EventCreatorErrorOccured_ShouldClearStepDescription_WhenViewIndexIsForPickDirectory()
    {
        // Arrange
        SetupEmptyCtorStreams();
        var sut = new ConfigureKindleViewModel(_container);
        // The view is first moved to pick directory (index 1) so the test can show that the error
        // clears the step text without changing the view index.
        NavigateToPickDirectoryRequested.Publish();
        Assert.IsFalse(string.IsNullOrEmpty(sut.StepDescription));
        
        // Act
        CreatorErrorOccured.Publish();
        
        // Assert
        sut.Destroy();
        Assert.Multiple(() =>
        {
            Assert.AreEqual(1, sut.ViewIndex);
            Assert.IsTrue(string.IsNullOrEmpty(sut.StepDescription));
        });
    }

    /// <summary>
    /// Initialize reads the "KindleSubMenuKind" entry. With no entry, the view stays on index 0.
    /// </summary>
    [Test]
    public void Initialize_ShouldNotChangeViewIndex_WhenNavigationParametersIsEmpty()
    {
        // Arrange
        SetupEmptyCtorStreams();
        var sut = new ConfigureKindleViewModel(_container);
        
        // Act
        sut.Initialize(new NavigationParameters());
        
        // Assert
        Assert.AreEqual(0, sut.ViewIndex);
        
        sut.Destroy();
    }

    [Test]
    public void Initialize_ShouldNotChangeViewIndex_WhenConnectDeviceIsSubMenuKind()
    {
        // Arrange
        SetupEmptyCtorStreams();
        var sut = new ConfigureKindleViewModel(_container);
        
        // Act
        sut.Initialize(new NavigationParameters
        {
            { "KindleSubMenuKind", KindleSubMenuKind.ConnectDevice }
        });
        
        // Assert
        Assert.AreEqual(0, sut.ViewIndex);
        
        sut.Destroy();
    }

    [Test]
    public void Initialize_ShouldChangeViewIndex_WhenPickDirectoryIsSubMenuKind()
    {
        // Arrange
        SetupEmptyCtorStreams();
        var sut = new ConfigureKindleViewModel(_container);
        
        // Act
        sut.Initialize(new NavigationParameters
        {
            { "KindleSubMenuKind", KindleSubMenuKind.PickDirectory }
        });
        
        // Assert
        Assert.AreEqual(1, sut.ViewIndex);
        
        sut.Destroy();
    }

    /// <summary>
    /// SerialNumber and ActivateDevice each need extra parameters besides the kind. With only the
    /// kind given, Initialize throws ArgumentException. Here Destroy runs only after Assert.Throws
    /// has passed.
    /// </summary>
    [Test]
    public void Initialize_ShouldThrowArgumentException_WhenSerialNumberIsSubMenuKindWithNoRootPath()
    {
        // Arrange
        SetupEmptyCtorStreams();
        var sut = new ConfigureKindleViewModel(_container);
        
        // Act & Assert
        Assert.Throws<ArgumentException>(() => sut.Initialize(new NavigationParameters
        {
            { "KindleSubMenuKind", KindleSubMenuKind.SerialNumber }
        }));
        
        sut.Destroy();
    }

    [Test]
    public void Initialize_ShouldThrowArgumentException_WhenActivateDeviceIsSubMenuKindWithNoKindleDeviceInfo()
    {
        // Arrange
        SetupEmptyCtorStreams();
        var sut = new ConfigureKindleViewModel(_container);
        
        // Act & Assert
        Assert.Throws<ArgumentException>(() => sut.Initialize(new NavigationParameters
        {
            { "KindleSubMenuKind", KindleSubMenuKind.ActivateDevice }
        }));
        
        sut.Destroy();
    }

    /// <summary>
    /// Called after SetUp and before the view model is built, so the streams exist when the
    /// constructor reads them. Each stream completes without emitting, so no pick-directory,
    /// activate or add-device request ever fires during a test.
    /// </summary>
    private void SetupEmptyCtorStreams()
    {
        // Observable.Empty(witness) uses its argument only to infer the element type. Neither
        // string.Empty nor the KindleDeviceInfo values below are ever emitted.
        _pickDirectoryViewModel.Setup(x => x.PickDirectoryStream).Returns(Observable.Empty(string.Empty));
        _serialNumberViewModel
            .Setup(x => x.ActivateDeviceRequestStream)
            .Returns(Observable.Empty(new KindleDeviceInfo(_serialNumber, DefaultDatFilePath)));
        // The serial-number mock exposes two request streams, activate and add device, and both
        // are given empty streams here.
        _serialNumberViewModel
            .Setup(x => x.AddKindleDeviceRequestStream)
            .Returns(Observable.Empty(new KindleDeviceInfo(_serialNumber, DefaultDatFilePath)));
        // The add-device mock also exposes an activate request stream of KindleDeviceInfo, and it
        // is made empty in the same way.
        _addKindleDeviceViewModel
            .Setup(x => x.ActivateDeviceRequestStream)
            .Returns(Observable.Empty(new KindleDeviceInfo(_serialNumber, DefaultDatFilePath)));
    }
}
