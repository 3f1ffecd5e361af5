/*
 * NUnit tests for PublicationOptionsViewModel, which is resolved through a DryIoc container
 * holding Moq mocks. Each test builds the view model, drives it with static Publish calls and its
 * commands, then checks its ViewType and IsAnimationEnabled or the events it sends back through
 * EventsHub. SetUp swaps in the immediate scheduler and installs a fresh container as the global
 * IoC container before every test. Nearly every test ends with OnNavigatedFrom, which the two
 * OnNavigatedFrom tests show drops the view model's event subscriptions.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Options.Publication;
using Ralmetra.Events.Options.PublicationOptionEvents;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.IoC;
using Ralmetra.ViewModels;
using Moq;
using NUnit.Framework;
using Prism.Navigation;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Common;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Options.Publication.MainOptionsViews;
using System;
using Ralmetra.Events.MainView;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Options.Publication;

[TestFixture]
public class PublicationOptionsViewModelTests
{
    private Mock<IPlatformInfo> _platformInfo;
    private Mock<IMainPublicationOptionsViewModel> _mainPublicationOptionsViewModel;
    private Mock<ICollectionChooseViewModel> _collectionChooseViewModel;
    /// <summary>
    /// One shared immediate scheduler; SetUp hands it to the Rx extensions so each Publish below is
    /// handled before the next line runs.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private Mock<IAccountSettings> _accountSettings;
    private Mock<IDialogService> _dialogService;
    private DryIocAdapter _container;

    [SetUp]
    public void SetUp()
    {
        // Runs first in SetUp, before any view model or test subscribes, so their Rx pipelines
        // pick up the immediate scheduler.
        System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);

        _platformInfo = new Mock<IPlatformInfo>();
        // Default for every test; the animation tests override it before they construct the view
        // model.
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(true);

        _mainPublicationOptionsViewModel = new Mock<IMainPublicationOptionsViewModel>();
        _mainPublicationOptionsViewModel.Setup(x => x.Clear());

        _collectionChooseViewModel = new Mock<ICollectionChooseViewModel>();
        _accountSettings = new Mock<IAccountSettings>();
        // Lets tests configure ShelfViewType on the account settings mock after SetUp, reached
        // through the collection view model.
        _collectionChooseViewModel.SetupGet(x => x.AccountSettings).Returns(_accountSettings.Object);

        _dialogService = new Mock<IDialogService>();

        _container = new();
        _container.RegisterConstant(_platformInfo.Object);
        // The factory returns the same mock object on every resolve, so setups made on the field
        // later in a test still reach what the view model resolved.
        _container.RegisterType(() => _mainPublicationOptionsViewModel.Object);
        _container.RegisterType(() => _collectionChooseViewModel.Object);
        _container.RegisterType(() => _dialogService.Object);
        // Replaces the global container each run, so no test sees mocks or setups from an earlier
        // one.
        IoCContainer.ConfigureContainer(_container);
    }

    [Test]
    public void PublicationOptionsCloseRequest_IsPublished_PublishedPublicationOptionsClosed()
    {
        var vm = new PublicationOptionsViewModel(_container);
        var wasPublished = false;
        // Take(1) ends this subscription after the first event, so it does not outlive the test.
        EventsHub.EventsStream<PublicationOptionsClosed>()
            .Take(1)
            .Subscribe(_ => wasPublished = true);

        PublicationOptionsCloseRequest.Publish();

        // Called only after Publish, so the view model's subscription is live while the close
        // request is handled.
        vm.OnNavigatedFrom(new NavigationParameters());

        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void SelectCollectionRequest_IsPublished_ViewNavigatesToShelvesSelection()
    {
        var vm = new PublicationOptionsViewModel(_container);
        var wasPublished = false;
        // Passes only when ViewType changes to ShelfSelection; both the flag and the property
        // value are asserted below.
        vm.ObservePropertyWithValue(vm => vm.ViewType)
          .Where(viewType => viewType == PublicationOptionsViewType.ShelfSelection)
          .Take(1)
          .Subscribe(_ => wasPublished = true);

        SelectCollectionRequest.Publish();

        vm.OnNavigatedFrom(new NavigationParameters());

        Assert.AreEqual(PublicationOptionsViewType.ShelfSelection, vm.ViewType);

        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void OnNavigatedFrom_ClearsPublicationOptionsCloseRequestSubscription()
    {
        // Navigating away right after construction removes the view model's handlers, so the close
        // request below has nothing to forward it as PublicationOptionsClosed.
        new PublicationOptionsViewModel(_container)
            .OnNavigatedFrom(new NavigationParameters());

        var wasPublished = false;
        EventsHub.EventsStream<PublicationOptionsClosed>()
            .Take(1)
            .Subscribe(_ => wasPublished = true);

        PublicationOptionsCloseRequest.Publish();

        Assert.IsFalse(wasPublished);
    }

    [Test]
    public void OnNavigatedFrom_ClearsSelectCollectionRequestSubscription()
    {
        var vm = new PublicationOptionsViewModel(_container);
        var wasPublished = false;
        vm.ObservePropertyWithValue(vm => vm.ViewType)
          .Where(viewType => viewType == PublicationOptionsViewType.ShelfSelection)
          .Take(1)
          .Subscribe(_ => wasPublished = true);

        vm.OnNavigatedFrom(new NavigationParameters());

        SelectCollectionRequest.Publish();

        // ViewType stays Main because the request arrives after the subscription was cleared.
        Assert.AreEqual(PublicationOptionsViewType.Main, vm.ViewType);

        Assert.IsFalse(wasPublished);
    }

    [Test]
    public void IsAnimationEnabled_ShouldReturnTrue_WhenDeviceIsNotSupportedEink()
    {
        // Overrides the SetUp default; it must come before construction so the view model sees
        // false.
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);

        var vm = new PublicationOptionsViewModel(_container);

        // The appear animation is marked finished before the flag is read, so the assertion checks
        // the value after that command.
        vm.AppearAnimationEndCommand.Execute(null);

        vm.OnNavigatedFrom(new NavigationParameters());

        // A device that is not e-ink keeps animations on.
        Assert.IsTrue(vm.IsAnimationEnabled);
    }

    [Test]
    public void IsAnimationEnabled_ShouldReturnFalse_WhenDeviceIsSupportedEink()
    {
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(true);

        var vm = new PublicationOptionsViewModel(_container);

        vm.AppearAnimationEndCommand.Execute(null);

        vm.OnNavigatedFrom(new NavigationParameters());

        // An e-ink device turns animations off.
        Assert.IsFalse(vm.IsAnimationEnabled);
    }

    [Test]
    public void WhenMainViewPageDownKeyPressedEventReceivedWhileShelvesSelectionIsVisible_SendsPublicationOptionPageDownKeyPressedEvent(
        [Values(ShelfViewType.TwoColumns, ShelfViewType.OneColumn)] ShelfViewType shelfViewType)
    {
        _accountSettings.SetupGet(x => x.ShelfViewType)
                        .Returns(shelfViewType);
        _dialogService.Setup(x => x.IsShowingDialog)
                         .Returns(false);

        var vm = new PublicationOptionsViewModel(_container);

        // The navigation parameters carry a PublicationId, a new Guid on each run.
        vm.Initialize(new NavigationParameters() { { "PublicationId", Guid.NewGuid() } });
        vm.AppearAnimationEndCommand.Execute(null);

        // Switches the view to shelf selection, which forwarding of key events requires.
        SelectCollectionRequest.Publish();

        var eventReceived = false;
        // Has no Take(1), so the using declaration disposes it at the end of the method instead.
        using var eventSubscription = EventsHub.EventsStream<PageDownKeyPressed>()
                .Subscribe(_ => eventReceived = true);

        // The main view's key event must come back out as the PageDownKeyPressed event that the
        // subscription above listens for.
        MainViewEvents.PageDownKeyPressed.Publish();

        vm.OnNavigatedFrom(new NavigationParameters());

        Assert.IsTrue(eventReceived);
    }

    [Test]
    public void WhenMainViewPageDownKeyPressedEventReceivedWhileShelvesSelectionIsVisibleAndIsShowingDialog_DoesNotSendsPublicationOptionPageDownKeyPressedEvent(
        [Values(ShelfViewType.TwoColumns, ShelfViewType.OneColumn)] ShelfViewType shelfViewType)
    {
        _accountSettings.SetupGet(x => x.ShelfViewType)
                        .Returns(shelfViewType);
        // With a dialog showing, the same key press must not be forwarded.
        _dialogService.Setup(x => x.IsShowingDialog)
                         .Returns(true);

        var vm = new PublicationOptionsViewModel(_container);

        vm.Initialize(new NavigationParameters() { { "PublicationId", Guid.NewGuid() } });
        vm.AppearAnimationEndCommand.Execute(null);

        SelectCollectionRequest.Publish();

        var eventReceived = false;
        using var eventSubscription = EventsHub.EventsStream<PageDownKeyPressed>()
                .Subscribe(_ => eventReceived = true);

        MainViewEvents.PageDownKeyPressed.Publish();

        vm.OnNavigatedFrom(new NavigationParameters());

        Assert.IsFalse(eventReceived);
    }

    [Test]
    public void WhenMainViewPageDownKeyPressedEventReceivedWhileShelvesSelectionIsNotVisible_DoesNotSendPublicationOptionPageDownKeyPressedEvent()
    {
        var vm = new PublicationOptionsViewModel(_container);

        vm.Initialize(new NavigationParameters() { { "PublicationId", Guid.NewGuid() } });
        vm.AppearAnimationEndCommand.Execute(null);

        var eventReceived = false;
        using var eventSubscription = EventsHub.EventsStream<PageDownKeyPressed>()
                .Subscribe(_ => eventReceived = true);

        MainViewEvents.PageDownKeyPressed.Publish();

        vm.OnNavigatedFrom(new NavigationParameters());

        Assert.IsFalse(eventReceived);
    }

    [Test]
    public void WhenMainViewPageUpKeyPressedEventReceivedWhileShelvesSelectionIsVisible_SendsPublicationOptionPageUpKeyPressedEvent(
        [Values(ShelfViewType.TwoColumns, ShelfViewType.OneColumn)] ShelfViewType shelfViewType)
    {
        _accountSettings.SetupGet(x => x.ShelfViewType)
                        .Returns(shelfViewType);
        _dialogService.Setup(x => x.IsShowingDialog)
                         .Returns(false);

        var vm = new PublicationOptionsViewModel(_container);

        vm.Initialize(new NavigationParameters() { { "PublicationId", Guid.NewGuid() } });
        vm.AppearAnimationEndCommand.Execute(null);

        // Shelf selection must be visible before the page-up key is forwarded.
        SelectCollectionRequest.Publish();

        var eventReceived = false;
        using var eventSubscription = EventsHub.EventsStream<PageUpKeyPressed>()
                .Subscribe(_ => eventReceived = true);

        MainViewEvents.PageUpKeyPressed.Publish();

        vm.OnNavigatedFrom(new NavigationParameters());

        Assert.IsTrue(eventReceived);
    }

    [Test]
    public void WhenMainViewPageUpKeyPressedEventReceivedWhileShelvesSelectionIsVisibleAndIsShowingDialog_DoesNotSendsPublicationOptionPageUpKeyPressedEvent(
        [Values(ShelfViewType.TwoColumns, ShelfViewType.OneColumn)] ShelfViewType shelfViewType)
    {
        _accountSettings.SetupGet(x => x.ShelfViewType)
                        .Returns(shelfViewType);
        // An open dialog suppresses forwarding of the page-up key.
        _dialogService.Setup(x => x.IsShowingDialog)
                         .Returns(true);

        var vm = new PublicationOptionsViewModel(_container);

        vm.Initialize(new NavigationParameters() { { "PublicationId", Guid.NewGuid() } });
        vm.AppearAnimationEndCommand.Execute(null);

        SelectCollectionRequest.Publish();

        var eventReceived = false;
        using var eventSubscription = EventsHub.EventsStream<PageUpKeyPressed>()
                .Subscribe(_ => eventReceived = true);

        MainViewEvents.PageUpKeyPressed.Publish();

        vm.OnNavigatedFrom(new NavigationParameters());

        Assert.IsFalse(eventReceived);
    }

    [Test]
    public void WhenMainViewPageUpKeyPressedEventReceivedWhileShelvesSelectionIsNotVisible_DoesNotSendPublicationOptionPageUpKeyPressedEvent()
    {
        var vm = new PublicationOptionsViewModel(_container);

        vm.Initialize(new NavigationParameters() { { "PublicationId", Guid.NewGuid() } });
        vm.AppearAnimationEndCommand.Execute(null);

        // Set up after construction; Moq applies it to calls made from here on, which covers the
        // key press below.
        _dialogService.Setup(x => x.IsShowingDialog)
                         .Returns(false);

        var eventReceived = false;
        using var eventSubscription = EventsHub.EventsStream<PageUpKeyPressed>()
                .Subscribe(_ => eventReceived = true);

        // Without shelf selection, the page-up key press must not produce PageUpKeyPressed.
        MainViewEvents.PageUpKeyPressed.Publish();

        vm.OnNavigatedFrom(new NavigationParameters());

        Assert.IsFalse(eventReceived);
    }
}
