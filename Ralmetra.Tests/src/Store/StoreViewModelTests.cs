/*
 * NUnit tests for StoreViewModel, which mirrors store-service and sign-in state into bindable
 * flags, options and commands. Each test builds the view model through CreateSut, which stubs the
 * strict store-service and user-manager mocks that SetUp registers in a DryIoc container. Tests
 * then drive the view model by publishing StoreEvents or calling its commands and LoadPackages,
 * and read back properties, property-change notifications or mock call counts. Assertions run
 * right after a Publish with no waiting, so every test relies on events being delivered
 * synchronously on the calling thread. The container and mocks are rebuilt before each test.
 */
using Ralmetra.Events.Store;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Store;
using Moq;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.PlatformServices;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional.Linq;

namespace Ralmetra.Tests.Store;

[TestFixture]
public class StoreViewModelTests
{
    /// <summary>
    /// One shared schedule provider, passed to ObservableExtensions.Init before every test so that
    /// reactive work does not need real time or threads.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    /// <summary>
    /// Rebuilt in SetUp, so constants registered by one test never reach the next.
    /// </summary>
    private IContainer _container;
    private Mock<IStoreService> _storeService;
    private Mock<IUserManager> _userManager;

    [SetUp]
    public void SetUp()
    {
        System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);
        _container = new DryIocAdapter();
        // Strict mocks throw on any call without a setup, so a test fails if the view model calls
        // a service member the test did not expect. SetupAllProperties lets the properties keep
        // assigned values.
        _storeService = new Mock<IStoreService>(MockBehavior.Strict).SetupAllProperties();
        // StopObservation is set up in every test, so any test may trigger it without failing.
        // Tests that need LoadActivePackages or RestoreSubscription add those setups themselves.
        _storeService.Setup(x => x.StopObservation());
        _userManager = new Mock<IUserManager>(MockBehavior.Strict).SetupAllProperties();
        _container.RegisterConstant(_storeService.Object);
        _container.RegisterConstant(_userManager.Object);
        // Registrations must come before this call and before CreateSut, because the view model is
        // built from this same container.
        IoCContainer.ConfigureContainer(_container);
    }

    /// <summary>
    /// The cases show TransactionInProgress starting as the store flag OR the sign-in flag. For
    /// example, (false, true) gives true, because a sign-in in progress alone is enough.
    /// </summary>
    [Test]
    [TestCase(true, false, true)]
    [TestCase(false, false, false)]
    [TestCase(false, true, true)]
    [TestCase(true, true, true)]
    public void Constructor_ShouldCreateValidTransactionInProgressState(bool startState, bool signInInProgress, bool expectedState)
    {
        using var sut = CreateSut(startState, false, signInInProgress);
        Assert.AreEqual(expectedState, sut.TransactionInProgress);
    }


    /// <summary>
    /// Eight cases cover every combination of the three inputs. ProcessingInProgress is false only
    /// when all three are false, so it acts as their OR.
    /// </summary>
    [Test]
    [TestCase(true, true, true, true)]
    [TestCase(true, true, false, true)]
    [TestCase(true, false, true, true)]
    [TestCase(true, false, false, true)]
    [TestCase(false, true, true, true)]
    [TestCase(false, true, false, true)]
    [TestCase(false, false, true, true)]
    [TestCase(false, false, false, false)]
    public void Constructor_ShouldCreateValidProcessingInProgressState(bool isTransactionInProgress, bool restoreInProgress, bool signInInProgress, bool expectedState)
    {
        using var sut = CreateSut(isTransactionInProgress, restoreInProgress, signInInProgress);
        Assert.AreEqual(expectedState, sut.ProcessingInProgress);
    }

    /// <summary>
    /// RestoreInProgress starts as the service's restore flag OR the sign-in flag. The transaction
    /// argument keeps its default of false.
    /// </summary>
    [Test]
    [TestCase(true, true, true)]
    [TestCase(true, false, true)]
    [TestCase(false, true, true)]
    [TestCase(false, false, false)]
    public void Constructor_ShouldCreateValidRestoreInProgressState(bool startState, bool signInInProgress,
        bool expectedState)
    {
        using var sut = CreateSut(restoreInProgress: startState, signInInProgress: signInInProgress);
        Assert.AreEqual(expectedState, sut.RestoreInProgress);
    }

    /// <summary>
    /// The second argument is passed to CreateSut's restoreInProgress parameter. Each case
    /// publishes a value equal to both start flags, and the assertions check that the published
    /// value then drives TransactionInProgress and ProcessingInProgress.
    /// </summary>
    [Test]
    [TestCase(true, true, true)]
    [TestCase(false, false, false)]
    public void Constructor_ShouldSubscribeToTransactionProcessingEvent(bool transactionInProgress,
        bool processingInProgress, bool expectedResult)
    {
        using var sut = CreateSut(transactionInProgress, processingInProgress);
        StoreEvents.TransactionProcessing.Publish(expectedResult);

        Assert.AreEqual(expectedResult, sut.TransactionInProgress);
        Assert.AreEqual(expectedResult, sut.ProcessingInProgress);
    }

    /// <summary>
    /// Only the last published value counts. A true followed by a false leaves both flags false, so
    /// the view model does not latch on the first true.
    /// </summary>
    [Test]
    public void Constructor_MultipleTransactionProcessingEventsAreHandled()
    {
        using var sut = CreateSut();
        StoreEvents.TransactionProcessing.Publish(true);
        StoreEvents.TransactionProcessing.Publish(false);

        Assert.AreEqual(false, sut.TransactionInProgress);
        Assert.AreEqual(false, sut.ProcessingInProgress);
    }

    [Test]
    public void Constructor_ShouldSubscribeToRestoreProcessingEvent()
    {
        using var sut = CreateSut();
        Assert.AreEqual(false, sut.RestoreInProgress);

        // A restore event alone is enough to raise ProcessingInProgress. The false event then
        // clears it, because no transaction or sign-in flag is set.
        StoreEvents.RestoreProcessing.Publish(true);
        Assert.AreEqual(true, sut.RestoreInProgress);
        Assert.AreEqual(true, sut.ProcessingInProgress);

        StoreEvents.RestoreProcessing.Publish(false);
        Assert.AreEqual(false, sut.RestoreInProgress);
        Assert.AreEqual(false, sut.ProcessingInProgress);
    }

    [Test]
    public void TransactionInProgress_PublishNotifyPropertyChanged()
    {
        using var sut = CreateSut();

        // The subscription's callback sets this local, so a true value proves that a change
        // notification came out of the Publish call.
        var result = false;
        var subscription = sut.ObservePropertyWithValue(s => s.TransactionInProgress)
            .Subscribe(_ => result = true);

        StoreEvents.TransactionProcessing.Publish(true);
        Assert.IsTrue(result);

        // Disposed by hand because the subscription outlives the using scope of sut.
        subscription.Dispose();
    }

    [Test]
    public void ProcessingInProgress_PublishNotifyPropertyChanged()
    {
        using var sut = CreateSut();

        var result = false;
        var subscription = sut.ObservePropertyWithValue(s => s.ProcessingInProgress)
            .Subscribe(_ => result = true);

        StoreEvents.TransactionProcessing.Publish(true);
        Assert.IsTrue(result);

        subscription.Dispose();
    }

    [Test]
    public void RestoreInProgress_PublishNotifyPropertyChanged()
    {
        using var sut = CreateSut();

        var result = false;
        var subscription = sut.ObservePropertyWithValue(s => s.RestoreInProgress)
            .Subscribe(_ => result = true);

        StoreEvents.RestoreProcessing.Publish(true);
        Assert.IsTrue(result);

        subscription.Dispose();
    }

    [Test]
    public void RestoreSubscriptionCommand_WhenThereIsProcessingInProgress_CantBeExecuted()
    {
        // A transaction already in progress makes ProcessingInProgress true, and the restore
        // command must then report that it cannot run.
        using var sut = CreateSut(true);
        Assert.AreEqual(true, sut.ProcessingInProgress);
        Assert.AreEqual(false, sut.RestoreSubscriptionCommand.CanExecute(default));
    }

    [Test]
    public void CanExecute_RestoreSubscriptionCommand_WhenThereIsNoProcessingInProgress()
    {
        using var sut = CreateSut();
        Assert.AreEqual(false, sut.ProcessingInProgress);
        Assert.AreEqual(true, sut.RestoreSubscriptionCommand.CanExecute(default));
    }

    [Test]
    public void RestoreSubscriptionCommand_Invokes_RestoreSubscription()
    {
        // This setup is needed because the command calls the strict mock; without it the call
        // would throw.
        _storeService.Setup(x => x.RestoreSubscription());

        using (var sut = CreateSut())
        {
            // Creating the view model alone must not start a restore.
            _storeService.Verify(x => x.RestoreSubscription(), Times.Never);

            sut.RestoreSubscriptionCommand.Execute(null);
        }

        // Checked after the using block has disposed sut, which shows that the single call came
        // from Execute and that disposal adds no further call.
        _storeService.Verify(x => x.RestoreSubscription(), Times.Once);
    }

    [Test]
    public void OpenRegulationsCommand_Publishes_OpenRegulationsRequestEvent()
    {
        var result = false;
        // Subscribed before sut exists, so the test listens on the shared EventsHub stream rather
        // than on the view model.
        var subscription = EventsHub.EventsStream<StoreEvents.OpenRegulationsRequest>()
            .Subscribe(_ => result = true);


        using (var sut = CreateSut())
        {
            sut.OpenRegulationsCommand.Execute(null);
        }

        Assert.IsTrue(result);
        subscription.Dispose();
    }

    [Test]
    public void LoadPackages_DelegatesToLoadActivePackages()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        sut.LoadPackages();

        // Still true here because the mock never publishes a product result, so nothing clears the
        // loading flag.
        Assert.IsTrue(sut.IsLoadingPackages);
        _storeService.Verify(x => x.LoadActivePackages(), Times.Once);
    }

    [Test]
    public void IsLoadingPackages_Publish_NotifyPropertyChanged()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        var result = false;
        // Keeps the last value seen rather than just the fact of a call, so the assert below
        // checks that the notification carried true.
        var subscription = sut.ObservePropertyWithValue(s => s.IsLoadingPackages)
            .Subscribe(r => result = r);

        Assert.IsFalse(sut.IsLoadingPackages);
        _storeService.Verify(x => x.LoadActivePackages(), Times.Never);
        sut.LoadPackages();
        Assert.IsTrue(sut.IsLoadingPackages);
        Assert.IsTrue(result);

        subscription.Dispose();
    }

    [Test]
    public void LoadPackages_DontDelegatesToStoreService_WhenLoadPackagesIsTrue()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        sut.LoadPackages();
        Assert.IsTrue(sut.IsLoadingPackages);
        _storeService.Verify(x => x.LoadActivePackages(), Times.Once);

        // A second LoadPackages while the first is still pending is ignored. The service count
        // stays at one and the flag stays true.
        sut.LoadPackages();
        Assert.IsTrue(sut.IsLoadingPackages);
        _storeService.Verify(x => x.LoadActivePackages(), Times.Once);
    }

    [Test]
    public void AvailableProductResultReceivedEvent_Updates_IsLoadingPackagesState()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        sut.LoadPackages();
        Assert.IsTrue(sut.IsLoadingPackages);

        // An error result (a None carrying NoNetwork) ends loading just as a success would.
        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(StoreErrorResponse.NoNetwork()));
        Assert.IsFalse(sut.IsLoadingPackages);
    }

    [Test]
    public void AvailableProductResultReceivedEvent_Updates_StoreError()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        sut.LoadPackages();
        // Starting a load does not by itself set an error.
        Assert.IsFalse(sut.StoreError.HasValue);

        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(StoreErrorResponse.NoNetwork()));
        // The Where filter makes HasValue true only if the stored error's status is NoNetwork, so
        // a different error would fail the test.
        Assert.IsTrue(sut.StoreError.Where(x => x.Status == StoreError.NoNetwork).HasValue);
    }

    [Test]
    public void StoreError_PublishNotifyPropertyChangedEvent()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        var result = false;
        var subscription = sut.ObservePropertyWithValue(s => s.StoreError)
            .Subscribe(r => result = true);
        // Subscribed before loading, so the notification counted is the one caused by the error
        // result.
        sut.LoadPackages();
        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(StoreErrorResponse.NoNetwork()));

        Assert.IsTrue(result);

        subscription.Dispose();
    }

    [Test]
    public void StoreError_PublishNotifyPropertyChangedEventOnErrorText()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        var result = false;
        // ErrorText is derived from StoreError, so a new error must also raise a notification for
        // this property.
        var subscription = sut.ObservePropertyWithValue(s => s.ErrorText)
            .Subscribe(r => result = true);
        sut.LoadPackages();
        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(StoreErrorResponse.NoNetwork()));

        Assert.IsTrue(result);

        subscription.Dispose();
    }

    [Test]
    public void StoreError_PublishNotifyPropertyChangedEventOnCanReload()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        var result = false;
        var subscription = sut.ObservePropertyWithValue(s => s.ErrorText)
            .Subscribe(r => result = true);
        sut.LoadPackages();
        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(StoreErrorResponse.NoNetwork()));

        Assert.IsTrue(result);

        subscription.Dispose();
    }

    [Test]
    public void AvailableProductResultReceivedEvent_Updates_PackageState()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        sut.LoadPackages();
        Assert.IsFalse(sut.Package.HasValue);


        // Kept in a local so that the package found in sut.Package can be compared with the one
        // that was published.
        var package = DummyPackage();
        // A Some result holding the package as a sequence. The view model then exposes the package
        // through its Package option.
        StoreEvents.AvailableProductResultReceived.Publish(Optional.Option.Some<IEnumerable<StorePackage>, StoreErrorResponse>(package
            .AsEnumerable()));

        Assert.IsTrue(sut.Package.Where(x => x == package).HasValue);
    }


    [Test]
    public void Package_PublishesNotifyPropertyChangedEvent()
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        var result = false;
        var subscription = sut.ObservePropertyWithValue(s => s.Package)
            .Subscribe(r => result = true);
        sut.LoadPackages();
        Assert.IsFalse(sut.Package.HasValue);


        StoreEvents.AvailableProductResultReceived.Publish(Optional.Option.Some<IEnumerable<StorePackage>, StoreErrorResponse>(DummyPackage()
            .AsEnumerable()));

        Assert.IsTrue(result);

        subscription.Dispose();
    }

    [Test]
    public void AvailableProductResultReceivedEvent_RestoresSubscriptionWhenIsRequested()
    {
        _storeService.Setup(x => x.LoadActivePackages());
        _storeService.Setup(x => x.RestoreSubscription());

        using var sut = CreateSut();
        // Passing true asks the view model to restore the subscription once products arrive.
        // RestoreSubscription is set up above because the strict mock would otherwise throw.
        sut.LoadPackages(true);
        Assert.IsFalse(sut.Package.HasValue);


        var package = DummyPackage();
        StoreEvents.AvailableProductResultReceived.Publish(Optional.Option.Some<IEnumerable<StorePackage>, StoreErrorResponse>(package
            .AsEnumerable()));

        Assert.IsTrue(sut.Package.Where(x => x == package).HasValue);
        // The restore runs exactly once, after the product result and not when loading starts.
        _storeService.Verify(x => x.RestoreSubscription(), Times.Once);
    }

    /// <summary>
    /// Six error kinds used to check that every error yields some ErrorText. The index comments
    /// match the order of the generated test cases.
    /// </summary>
    private static object[] _allStoreErrorsSource = new object[]
    {
        /*0*/ StoreErrorResponse.GeneralError(),
        /*1*/ StoreErrorResponse.NoNetwork(),
        /*2*/ StoreErrorResponse.CannotMakePayments(),
        /*3*/ StoreErrorResponse.NoAvailablePackages(),
        /*4*/ StoreErrorResponse.StoreUnavailable(),
        /*5*/ StoreErrorResponse.MaintenanceOnServerError(new Exception("test"))
    };

    /// <summary>
    /// The same list without NoAvailablePackages. That error is the one tested separately, because
    /// it must leave CanReload false.
    /// </summary>
    private static object[] _canReloadStoreErrorsSource = new object[]
    {
        /*0*/ StoreErrorResponse.GeneralError(),
        /*1*/ StoreErrorResponse.NoNetwork(),
        /*2*/ StoreErrorResponse.CannotMakePayments(),
        /*3*/ StoreErrorResponse.StoreUnavailable(),
        /*4*/ StoreErrorResponse.MaintenanceOnServerError(new Exception("test"))
    };

    [Test]
    [TestCaseSource(nameof(_allStoreErrorsSource))]
    public void ErrorText_IsNotEmptyWhenThereIsError(StoreErrorResponse error)
    {
        _storeService.Setup(x => x.LoadActivePackages());

        using var sut = CreateSut();
        sut.LoadPackages();
        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(error));

        // Only non-emptiness is checked, not the wording of each message.
        Assert.IsNotEmpty(sut.ErrorText);
    }

    [Test]
    public void Constructor_WhenStoreErrorHasNoValue_ThanErrorTextIsEmpty()
    {
        using var sut = CreateSut();

        Assert.IsTrue(!sut.StoreError.HasValue);
        // With no error, ErrorText is an empty string and not null, since IsEmpty would fail on
        // null.
        Assert.IsEmpty(sut.ErrorText);
    }

    [Test]
    [TestCaseSource(nameof(_canReloadStoreErrorsSource))]
    public void CanReload_IsTrueForError(StoreErrorResponse error)
    {
        _storeService.Setup(x => x.LoadActivePackages());
        using var sut = CreateSut();
        sut.LoadPackages();
        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(error));

        Assert.IsTrue(sut.CanReload);
    }

    [Test]
    public void CanReload_IsFalseWhenThereIsNoError()
    {
        using var sut = CreateSut();

        Assert.IsTrue(!sut.StoreError.HasValue);
        // With no error there is nothing to reload, so CanReload is false.
        Assert.IsFalse(sut.CanReload);
    }

    [Test]
    public void CanReload_IsFalseWhenThereIsNoAvailablePackagesError()
    {
        _storeService.Setup(x => x.LoadActivePackages());
        using var sut = CreateSut();
        sut.LoadPackages();
        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(StoreErrorResponse.NoAvailablePackages()));

        // An empty catalogue is reported as an error, but it cannot be reloaded, unlike the five
        // errors above.
        Assert.IsFalse(sut.CanReload);
    }

    [Test]
    public void HideInfoCommand_PublishHideAdditionalInfoRequest()
    {
        var result = false;
        var subscription = EventsHub.EventsStream<StoreEvents.HideAdditionalInfoRequest>()
            .Subscribe(_ => result = true);


        using (var sut = CreateSut())
        {
            sut.HideInfoCommand.Execute(null);
        }

        Assert.IsTrue(result);
        subscription.Dispose();
    }

    [Test]
    public void Dispose_RemovesAllSubscriptions()
    {
        // Not wrapped in using, because the test calls Dispose itself and then keeps reading
        // properties.
        var sut = CreateSut();

        sut.Dispose();

        // Events published after Dispose must not reach the view model. Each flag checked below
        // keeps its constructor value, which is false because CreateSut defaults all inputs to
        // false.
        StoreEvents.AvailableProductResultReceived.Publish(
            Optional.Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(StoreErrorResponse.NoNetwork()));
        StoreEvents.TransactionProcessing.Publish(true);
        StoreEvents.RestoreProcessing.Publish(true);

        Assert.IsFalse(sut.StoreError.HasValue);
        Assert.IsFalse(sut.TransactionInProgress);
        Assert.IsFalse(sut.ProcessingInProgress);
        Assert.IsFalse(sut.RestoreInProgress);
    }

    #region Helpers

    /// <summary>
    /// Stubs the service getters and the user manager's observable before constructing the view
    /// model, so that the constructor reads these values. Tests that call CreateSut more than once
    /// have the newest setups replace the earlier ones.
    /// </summary>
    private StoreViewModel CreateSut(
        bool isTransactionInProgress = false,
        bool restoreInProgress = false,
        bool signInInProgress = false
    )
    {
        _storeService.SetupGet(x => x.IsTransactionInProgress).Returns(isTransactionInProgress);
        _storeService.SetupGet(x => x.RestoreInProgress).Returns(restoreInProgress);

        // Observable.Return emits the single sign-in value and then completes. This gives the
        // constructor the value immediately, while later sign-in changes cannot be tested.
        _userManager.SetupGet(x => x.OperationInProgress).Returns(Observable.Return(signInInProgress));

        return new StoreViewModel(_container);
    }

    private StorePackage DummyPackage()
    {
        // Builds a new instance on each call, so tests that compare packages keep the instance
        // they publish.
        return new StorePackage("1", "title", "description", "trial", false, Enumerable.Empty<StorePackageRowInfo>(), false);
    }

    #endregion
}
