/*
 * Unit tests for BookshelfTabViewModel that build it from a DryIocAdapter container filled with
 * Moq mocks, then check back-button handling and how page-up and page-down key events from the
 * main view are passed on. Setup recreates every mock and the container before each test and also
 * hands the container to the static IoCContainer. CreateSut then adds stream and sub-view-model
 * setups and constructs the subject. Each key test fixes sign-in, Kindle mode, dialog state and
 * shelf settings on the mocks, then activates the subject and sets ShowCollectionDetailsView. It
 * subscribes to the target event on EventsHub, publishes the main-view key event, and deactivates
 * the subject before asserting.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events.Shelf;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.Shelf.Kindle;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Shelf;

/// <summary>
/// Every test gets a fresh set of mocks and a fresh container from Setup, so setups made in one
/// test never carry into the next.
/// </summary>
[TestFixture]
public class BookshelfTabViewModelTests
{
    /// <summary>
    /// Built in Setup, then passed both to the static IoCContainer and to the BookshelfTabViewModel
    /// constructor in CreateSut.
    /// </summary>
    private IContainer _container;
    private Mock<IUserManager> _userManager;
    private Mock<IPlatformInfo> _platformInfo;
    private Mock<IMainScreenTabsController> _tabsController;
    private Mock<IBookshelfViewModel> _bookShelfViewModel;
    private Mock<ICollectionDetailsViewModel> _collectionDetailsViewModel;
    private Mock<IKindleAvailabilityService> _kindleAvailabilityService;
    private Mock<IKindleDeviceDetector> _kindleDeviceDetector;
    private Mock<IRalmetraDialogService> _dialogService;
    private Mock<IKindleBookshelfViewModel> _kindleBookshelfViewModel;
    /// <summary>
    /// Not registered in the container. It reaches the subject only through the AccountSettings
    /// property of the bookshelf view model mock, set in CreateSut, so that is the only route the
    /// ShelfViewType setups in the key tests have to the subject.
    /// </summary>
    private Mock<IAccountSettings> _accountSettings;
    private Mock<IOnBoardingService> _onBoardingService;
    private Mock<IAppNavigationService> _navigationService;
    /// <summary>
    /// Registered so the container can supply it, but given no setups, so any member read from it
    /// returns Moq's default value.
    /// </summary>
    private Mock<IRealmFactory> _realmFactory;

    [SetUp]
    public void Setup()
    {
        // Runs first in every setup, before any mock or container exists, so it is already
        // configured when CreateSut builds the subject.
        ImmediateScheduleProvider.Instance.Init(true);

        _userManager = new Mock<IUserManager>();
        _platformInfo = new Mock<IPlatformInfo>();
        // Every test runs with IsSupportedEink false, and no test here overrides it.
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);
        _tabsController = new Mock<IMainScreenTabsController>();
        _bookShelfViewModel = new Mock<IBookshelfViewModel>();
        _collectionDetailsViewModel = new Mock<ICollectionDetailsViewModel>();
        _kindleAvailabilityService = new Mock<IKindleAvailabilityService>();
        _kindleDeviceDetector = new Mock<IKindleDeviceDetector>();
        _dialogService = new Mock<IRalmetraDialogService>();
        _onBoardingService = new Mock<IOnBoardingService>();
        _navigationService = new Mock<IAppNavigationService>();
        _realmFactory = new Mock<IRealmFactory>();
        _kindleBookshelfViewModel = new Mock<IKindleBookshelfViewModel>();
        _accountSettings = new Mock<IAccountSettings>();

        // Each registration below is a lambda returning the mock's Object, so resolving an
        // interface hands back the same mock that the test configures.
        _container = new DryIocAdapter();
        _container.RegisterType<IUserManager>(() => _userManager.Object);
        _container.RegisterType<IPlatformInfo>(() => _platformInfo.Object);
        _container.RegisterType<IMainScreenTabsController>(() => _tabsController.Object);
        _container.RegisterType<IBookshelfViewModel>(() => _bookShelfViewModel.Object);
        _container.RegisterType<ICollectionDetailsViewModel>(() => _collectionDetailsViewModel.Object);
        _container.RegisterType<IKindleAvailabilityService>(() => _kindleAvailabilityService.Object);
        _container.RegisterType<IKindleDeviceDetector>(() => _kindleDeviceDetector.Object);
        _container.RegisterType<IOnBoardingService>(() => _onBoardingService.Object);
        _container.RegisterType<IRalmetraDialogService>(() => _dialogService.Object);
        _container.RegisterType<IAppNavigationService>(() => _navigationService.Object);
        _container.RegisterType<IRealmFactory>(() => _realmFactory.Object);
        _container.RegisterType<IKindleBookshelfViewModel>(() => _kindleBookshelfViewModel.Object);

        // Hands the same container to the static IoCContainer here; CreateSut later passes it to
        // the constructor as well.
        IoCContainer.ConfigureContainer(_container);
    }

    /// <summary>
    /// A null container must be rejected at construction with ArgumentNullException. The
    /// null-forgiving operator only silences the nullable warning on the argument.
    /// </summary>
    [Test]
    public void Ctor_ContainerIsNull_ThrowsArgumentNullException()
    {
        // ReSharper disable once ObjectCreationAsStatement
        Assert.Throws<ArgumentNullException>(() => new BookshelfTabViewModel(null!));
    }

    /// <summary>
    /// With no collection details view showing, a back press must go to the tabs controller's
    /// GoBack. GoBack is set up to return false so the call has a defined result, and the test
    /// checks only that it was called.
    /// </summary>
    [Test]
    public void OnBackButtonPressed_DelegatesToMainScreenTabsController_ShowShowCollectionDetailsViewIsNotSet()
    {
        _tabsController.Setup(x => x.GoBack()).Returns(false);

        var sut = CreateSut();
        sut.ShowCollectionDetailsView = false;

        sut.OnBackButtonPressed();

        _tabsController.Verify(x => x.GoBack());
    }

    /// <summary>
    /// With the collection details view showing, a back press must close that view instead: GoBack
    /// is never reached and ShowCollectionDetailsView ends up false.
    /// </summary>
    [Test]
    public void OnBackButtonPressed_ResetsShowCollectionDetailsView_ShowCollectionDetailsViewIsSet()
    {
        var sut = CreateSut();
        sut.ShowCollectionDetailsView = true;

        sut.OnBackButtonPressed();

        // Times.Never makes the test fail if the back press also reached the tabs controller.
        _tabsController.Verify(x => x.GoBack(), Times.Never);

        Assert.IsFalse(sut.ShowCollectionDetailsView);
    }

    /// <summary>
    /// [Values] on both parameters makes NUnit run every combination: 2 shelf types times 2 view
    /// types gives 4 cases, from Local with GridWithTitles to Shared with ListCompact. Each case
    /// expects a main-view PageDown to be sent on as BookshelfViewEvents.PageDownKeyPressed.
    /// </summary>
    [Test]
    public void WhenMainViewPageDownKeyPressedEventReceivedWhileBookshelfIsVisible_SendsBookshelfViewPageDownKeyPressedEvent
    (
        [Values(ShelfType.Local, ShelfType.Shared)] ShelfType shelfType,
        [Values(
            ShelfViewType.GridWithTitles,
            ShelfViewType.ListCompact)] ShelfViewType shelfViewType
    )
    {
        // Signed in on a supported mobile OS, with Kindle mode off and no dialog showing, is the
        // state where the event should be passed on. The negative tests below flip either the
        // dialog flag or the Kindle flag.
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(false);
        // ShelfType is an Option, so the parameter is wrapped with Some to give a present value.
        _bookShelfViewModel.SetupGet(x => x.ShelfType).Returns(shelfType.Some());
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = CreateSut();

        // Activation comes first, then the view flag, then the subscription. By the time the key
        // event is published, the subject is active with the bookshelf, not collection details, in
        // front.
        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = false;

        // Set by the subscription's lambda. The test reads it with no wait, so the handler must
        // already have run by the time Publish and OnBecomeInactive return.
        var eventReceived = false;
        // The using declaration disposes the subscription when the method returns, so this handler
        // stops listening after the test.
        using var subscription = EventsHub.EventsStream<BookshelfViewEvents.PageDownKeyPressed>()
            .Subscribe(_ => { eventReceived = true; });

        // The main-view event is the input; the subject is expected to turn it into the
        // bookshelf-level event subscribed to above.
        Events.MainView.MainViewEvents.PageDownKeyPressed.Publish();
        // Deactivation happens before the assertion, so the result reflects only what was
        // delivered while the subject was active.
        sut.OnBecomeInactive();

        Assert.IsTrue(eventReceived);
    }

    /// <summary>
    /// Same setup and same 4 cases as the forwarding test, except IsShowingDialog is true. An open
    /// dialog must block the bookshelf PageDown event.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageDownKeyPressedEventReceivedWhileBookshelfIsVisibleAndIsShowingDialog_DoesNotSendsBookshelfViewPageDownKeyPressedEvent
        (
            [Values(ShelfType.Local, ShelfType.Shared)] ShelfType shelfType,
            [Values(
                ShelfViewType.GridWithTitles,
                ShelfViewType.ListCompact)] ShelfViewType shelfViewType
        )
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(false);
        _bookShelfViewModel.SetupGet(x => x.ShelfType).Returns(shelfType.Some());
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);
        // The only setup that differs from the forwarding test above.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = false;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<BookshelfViewEvents.PageDownKeyPressed>()
            .Subscribe(_ => { eventReceived = true; });

        Events.MainView.MainViewEvents.PageDownKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsFalse(eventReceived);
    }

    /// <summary>
    /// Kindle mode on must suppress the bookshelf PageDown event. ShelfType and ShelfViewType are
    /// left unset here, so the mocks return Moq's default values for them.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageDownKeyPressedEventReceivedWhileKindleModeIsEnabled_DoesNotSendBookshelfViewPageDownKeyPressedEvent()
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        // The only state flag flipped relative to the forwarding setup.
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(true);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = false;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<BookshelfViewEvents.PageDownKeyPressed>()
            .Subscribe(_ => { eventReceived = true; });

        Events.MainView.MainViewEvents.PageDownKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsFalse(eventReceived);
    }

    /// <summary>
    /// Page-up counterpart of the PageDown forwarding test, with the same 4 shelf type and view
    /// type cases.
    /// </summary>
    [Test]
    public void WhenMainViewPageUpKeyPressedEventReceivedWhileBookshelfIsVisible_SendsBookshelfViewPageUpKeyPressedEvent
    (
        [Values(ShelfType.Local, ShelfType.Shared)] ShelfType shelfType,
        [Values(
            ShelfViewType.GridWithTitles,
            ShelfViewType.ListCompact)] ShelfViewType shelfViewType
    )
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(false);
        _bookShelfViewModel.SetupGet(x => x.ShelfType).Returns(shelfType.Some());
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = false;

        var eventReceived = false;
        // Subscribes to the page-up event type only, so a PageDown event would not set the flag.
        using var subscription = EventsHub.EventsStream<BookshelfViewEvents.PageUpKeyPressed>()
            .Subscribe(_ => { eventReceived = true; });

        Events.MainView.MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsTrue(eventReceived);
    }

    /// <summary>
    /// Page-up counterpart of the dialog test: an open dialog must block
    /// BookshelfViewEvents.PageUpKeyPressed.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageUpKeyPressedEventReceivedWhileBookshelfIsVisibleAndIsShowingDialog_DoesNotSendsBookshelfViewPageUpKeyPressedEvent
        (
            [Values(ShelfType.Local, ShelfType.Shared)] ShelfType shelfType,
            [Values(
                ShelfViewType.GridWithTitles,
                ShelfViewType.ListCompact)] ShelfViewType shelfViewType
        )
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(false);
        _bookShelfViewModel.SetupGet(x => x.ShelfType).Returns(shelfType.Some());
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);
        // IsShowingDialog true is the one difference from the page-up forwarding test.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = false;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<BookshelfViewEvents.PageUpKeyPressed>()
            .Subscribe(_ => { eventReceived = true; });

        Events.MainView.MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsFalse(eventReceived);
    }

    /// <summary>
    /// Page-up counterpart of the Kindle-mode test; ShelfType and ShelfViewType again stay unset.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageUpKeyPressedEventReceivedWhileKindleModeIsEnabled_DoesNotSendBookshelfViewPageUpKeyPressedEvent
        ()
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(true);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = false;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<BookshelfViewEvents.PageUpKeyPressed>()
            .Subscribe(_ => { eventReceived = true; });

        Events.MainView.MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsFalse(eventReceived);
    }

    /// <summary>
    /// With ShowCollectionDetailsView true, the same main-view PageDown must arrive instead as
    /// CollectionDetailsViewEvents.PageDownKeyPressed, across the same 4 cases.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageDownKeyPressedEventReceivedWhileCollectionDetailsViewIsShown_SendsCollectionDetailsViewPageDownKeyPressedEvent
        (
            [Values(ShelfType.Local, ShelfType.Shared)] ShelfType shelfType,
            [Values(
                ShelfViewType.GridWithTitles,
                ShelfViewType.ListCompact)] ShelfViewType shelfViewType
        )
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(false);
        var shelfTypeOption = shelfType.Some();
        _bookShelfViewModel.SetupGet(x => x.ShelfType).Returns(shelfTypeOption);
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = CreateSut();

        sut.OnBecomeActive();
        // This flag is what sends the key to the collection details event instead of the bookshelf
        // one.
        sut.ShowCollectionDetailsView = true;

        var eventReceived = false;
        // Listens on the collection details event stream rather than the bookshelf one.
        using var subscription = EventsHub.EventsStream<CollectionDetailsViewEvents.PageDownKeyPressed>().Subscribe(_ =>
        {
            eventReceived = true;
        });

        Events.MainView.MainViewEvents.PageDownKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsTrue(eventReceived);
    }

    /// <summary>
    /// An open dialog must block the collection details PageDown event as well, for all 4 shelf
    /// type and view type cases.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageDownKeyPressedEventReceivedWhileCollectionDetailsViewIsShownAndIsShowingDialog_DoesNotSendsCollectionDetailsViewPageDownKeyPressedEvent
        (
            [Values(ShelfType.Local, ShelfType.Shared)] ShelfType shelfType,
            [Values(
                ShelfViewType.GridWithTitles,
                ShelfViewType.ListCompact)] ShelfViewType shelfViewType
        )
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(false);
        var shelfTypeOption = shelfType.Some();
        _bookShelfViewModel.SetupGet(x => x.ShelfType).Returns(shelfTypeOption);
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = true;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<CollectionDetailsViewEvents.PageDownKeyPressed>().Subscribe(_ =>
        {
            eventReceived = true;
        });

        Events.MainView.MainViewEvents.PageDownKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsFalse(eventReceived);
    }

    /// <summary>
    /// Kindle mode on must keep CollectionDetailsViewEvents.PageDownKeyPressed from being sent.
    /// This test leaves ShowCollectionDetailsView false, as the bookshelf Kindle test does.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageDownKeyPressedEventReceivedWhileKindleModeIsEnabled_DoesNotSendCollectionDetailsViewPageDownKeyPressedEvent
        ()
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(true);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = false;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<CollectionDetailsViewEvents.PageDownKeyPressed>().Subscribe(_ =>
        {
            eventReceived = true;
        });

        Events.MainView.MainViewEvents.PageDownKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsFalse(eventReceived);
    }

    /// <summary>
    /// Page-up counterpart of the collection details forwarding test, expecting
    /// CollectionDetailsViewEvents.PageUpKeyPressed.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageUpKeyPressedEventReceivedWhileCollectionDetailsViewIsShown_SendsCollectionDetailsViewPageUpKeyPressedEvent
        (
            [Values(ShelfType.Local, ShelfType.Shared)] ShelfType shelfType,
            [Values(
                ShelfViewType.GridWithTitles,
                ShelfViewType.ListCompact)] ShelfViewType shelfViewType
        )
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(false);
        var shelfTypeOption = shelfType.Some();
        _bookShelfViewModel.SetupGet(x => x.ShelfType).Returns(shelfTypeOption);
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = true;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<CollectionDetailsViewEvents.PageUpKeyPressed>().Subscribe(_ =>
        {
            eventReceived = true;
        });

        Events.MainView.MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsTrue(eventReceived);
    }

    /// <summary>
    /// Page-up counterpart of the collection details dialog test.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageUpKeyPressedEventReceivedWhileCollectionDetailsViewIsShownAndIsShowingDialog_DoesNotSendsCollectionDetailsViewPageUpKeyPressedEvent
        (
            [Values(ShelfType.Local, ShelfType.Shared)] ShelfType shelfType,
            [Values(
                ShelfViewType.GridWithTitles,
                ShelfViewType.ListCompact)] ShelfViewType shelfViewType
        )
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(false);
        var shelfTypeOption = shelfType.Some();
        _bookShelfViewModel.SetupGet(x => x.ShelfType).Returns(shelfTypeOption);
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = true;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<CollectionDetailsViewEvents.PageUpKeyPressed>().Subscribe(_ =>
        {
            eventReceived = true;
        });

        Events.MainView.MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsFalse(eventReceived);
    }

    /// <summary>
    /// Page-up counterpart of the collection details Kindle-mode test, again with
    /// ShowCollectionDetailsView false.
    /// </summary>
    [Test]
    public void
        WhenMainViewPageUpKeyPressedEventReceivedWhileKindleModeIsEnabled_DoesNotSendCollectionDetailsViewPageUpKeyPressedEvent
        ()
    {
        _kindleAvailabilityService.Setup(x => x.IsSupportedMobileOs()).Returns(true);
        _userManager.SetupGet(x => x.IsSignedIn).Returns(true);
        _kindleBookshelfViewModel.SetupGet(x => x.KindleModeEnabled).Returns(true);
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = CreateSut();

        sut.OnBecomeActive();
        sut.ShowCollectionDetailsView = false;

        var eventReceived = false;
        using var subscription = EventsHub.EventsStream<CollectionDetailsViewEvents.PageUpKeyPressed>().Subscribe(_ =>
        {
            eventReceived = true;
        });

        Events.MainView.MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnBecomeInactive();

        Assert.IsFalse(eventReceived);
    }

    /// <summary>
    /// Completes the mock wiring and constructs the subject from the container. Each test calls it
    /// after its own setups. Its setups touch other members, so they add to the test's setups and
    /// replace none of them.
    /// </summary>
    private BookshelfTabViewModel CreateSut()
    {
        // Each stream getter returns Observable.Empty, which completes without emitting. Nothing
        // subscribed to these streams ever sees a collection, trash, selection or go-back request
        // during a test.
        _bookShelfViewModel.SetupGet(x => x.CollectionSelectedStream).Returns(Observable.Empty<Guid>());
        _bookShelfViewModel.SetupGet(x => x.TrashSelectedStream).Returns(Observable.Empty<Unit>());
        _bookShelfViewModel.SetupGet(x => x.SelectPublicationToCollectionStream).Returns(Observable.Empty<Guid>());
        _collectionDetailsViewModel.SetupGet(x => x.GoBackRequestStream).Returns(Observable.Empty<Unit>());
        // Links the Kindle bookshelf and account settings mocks to the bookshelf view model mock,
        // so the KindleModeEnabled and ShelfViewType setups in the tests are reachable through it.
        _bookShelfViewModel.SetupGet(x => x.KindleBookshelfViewModel).Returns(_kindleBookshelfViewModel.Object);
        _bookShelfViewModel.SetupGet(x => x.AccountSettings).Returns(_accountSettings.Object);
        // A void setup with no callback. The call does nothing, just as it would on a loose mock
        // without this setup.
        _bookShelfViewModel.Setup(x => x.OnBecomeActive());
        // The getter returns the enum's zero value.
        _collectionDetailsViewModel.SetupGet(x => x.ViewType).Returns(default(CollectionViewType));

        // The constructor takes only the container, which holds the registrations made in Setup.
        return new BookshelfTabViewModel
        (
            _container
        );
    }
}
