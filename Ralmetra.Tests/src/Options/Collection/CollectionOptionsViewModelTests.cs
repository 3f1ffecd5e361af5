/*
 * Unit tests for CollectionOptionsViewModel. They check that a page-up or page-down key event from
 * the main view is passed on only when publication selection has been requested and no dialog is
 * showing. Each test builds mocks and registers them in a DryIoc container that is installed
 * through IoCContainer. It then creates the view model, initializes it with a random CollectionId
 * and runs AppearAnimationEndCommand. Finally it publishes a MainViewEvents key event, calls
 * OnNavigatedFrom, and asserts on a flag set by an EventsStream subscription.
 */
using Ralmetra.Dialogs;
using Ralmetra.Events.MainView;
using Ralmetra.Events.Options.CollectionOptionEvents;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Options.Collection;
using Ralmetra.ViewModels;
using Moq;
using NUnit.Framework;
using Prism.Navigation;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using static Ralmetra.Core.Utils.Client.EventsHub;

namespace Ralmetra.Tests.Options.Collection;

/// <summary>
/// NUnit calls SetUp before every test, so each test gets fresh mocks and a freshly configured
/// global container.
/// </summary>
[TestFixture]
public class CollectionOptionsViewModelTests
{
    private Mock<IPlatformInfo> _platformInfo;
    private Mock<IAccountSettings> _accountSettings;
    private Mock<IMainCollectionOptionsViewModel> _mainCollectionOptionsViewModel;
    private Mock<IPublicationChooseViewModel> _publicationChooseViewModel;
    private Mock<IDialogService> _dialogService;
    private DryIocAdapter _container;

    /// <summary>
    /// The tests assert right after publishing, with no waiting, so they rely on this provider
    /// making the Rx work run inline.
    /// </summary>
    private readonly Ralmetra.Core.Utils.Client.IScheduleProvider _schedule = Ralmetra.Core.Utils.Client.ImmediateScheduleProvider.Instance;

    [SetUp]
    public void SetUp()
    {
        // Runs first in SetUp so the Rx helpers are configured with the inline provider before any
        // view model subscribes.
        System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);

        _platformInfo = new Mock<IPlatformInfo>();
        // Every test in the fixture runs with this platform flag set to true.
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(true);

        _accountSettings = new Mock<IAccountSettings>();

        _mainCollectionOptionsViewModel = new Mock<IMainCollectionOptionsViewModel>();
        // This stream is empty by default, so it completes without emitting and no option
        // invocation reaches the view model.
        _mainCollectionOptionsViewModel
            .SetupGet(x => x.OptionInvokedStream)
            .Returns(Observable.Empty<Unit>());
        _mainCollectionOptionsViewModel.Setup(x => x.Clear());

        _publicationChooseViewModel = new Mock<IPublicationChooseViewModel>();
        // Gives the chooser mock the account settings mock, so a test can set ShelfViewType on
        // _accountSettings and the chooser returns it.
        _publicationChooseViewModel
            .SetupGet(x => x.AccountSettings)
            .Returns(_accountSettings.Object);

        _dialogService = new Mock<IDialogService>();

        // The lambdas return the same mock objects on every resolve, so setups a test adds after
        // SetUp still apply to what the view model gets.
        _container = new DryIocAdapter();
        _container.RegisterConstant(_platformInfo.Object);
        _container.RegisterType(() => _mainCollectionOptionsViewModel.Object);
        _container.RegisterType(() => _publicationChooseViewModel.Object);
        _container.RegisterType(() => _dialogService.Object);
        // This replaces the global container on every run, so no test sees registrations left from
        // an earlier one.
        IoCContainer.ConfigureContainer(_container);
    }

    [Test]
    public void CtorHasNullGuards()
    {
        // Reflection-based check that each constructor rejects null arguments.
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(CollectionOptionsViewModel));
    }

    [Test]
    public void WhenMainViewPageDownKeyPressedEventReceivedWhilePublicationSelectionIsVisible_SendsCollectionOptionPageDownKeyPressedEvent(
        [Values(ShelfViewType.Grid, ShelfViewType.List)] ShelfViewType shelfViewType)
    {
        // The Values attribute makes NUnit run this test once for Grid and once for List, so both
        // shelf layouts are covered.
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);

        var selectPublicationRequestSubject = new Subject<Unit>();
        // The stream is set up before the view model is built, so whichever step reads it gets
        // this subject.
        _mainCollectionOptionsViewModel
            .SetupGet(x => x.SelectPublicationRequestStream)
            .Returns(selectPublicationRequestSubject);

        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        // The order is construct, Initialize, AppearAnimationEndCommand, then the subject emits,
        // so the selection request arrives after the view model is fully activated.
        var sut = new CollectionOptionsViewModel(_container);
        sut.Initialize(new NavigationParameters { { "CollectionId", Guid.NewGuid() } });
        sut.AppearAnimationEndCommand.Execute(null);

        // One emission stands for the user asking to choose a publication, which is what the test
        // name calls selection being visible.
        selectPublicationRequestSubject.OnNext(Unit.Default);

        var eventReceived = false;

        // Disposing the subscription when the using block ends keeps the static event stream from
        // calling this test's lambda in later tests.
        using (EventsStream<PageDownKeyPressed>().Subscribe(_ => eventReceived = true))
        {
            MainViewEvents.PageDownKeyPressed.Publish();

            // Navigating away happens after the publish, so the flag records only events delivered
            // while the view model was active.
            sut.OnNavigatedFrom(new NavigationParameters());

            Assert.IsTrue(eventReceived);
        }
    }

    [Test]
    public void WhenMainViewPageDownKeyPressedEventReceivedWhilePublicationSelectionIsVisibleAndIsShowingDialog_DoesNotSendsCollectionOptionPageDownKeyPressedEvent(
        [Values(ShelfViewType.Grid, ShelfViewType.List)] ShelfViewType shelfViewType)
    {
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);

        var selectPublicationRequestSubject = new Subject<Unit>();
        _mainCollectionOptionsViewModel
            .SetupGet(x => x.SelectPublicationRequestStream)
            .Returns(selectPublicationRequestSubject);

        // Same steps as the test above, but with a dialog showing, and the event is expected to be
        // held back.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        var sut = new CollectionOptionsViewModel(_container);
        sut.Initialize(new NavigationParameters { { "CollectionId", Guid.NewGuid() } });
        sut.AppearAnimationEndCommand.Execute(null);

        // The selection request still arrives, so the dialog flag is the only difference from the
        // positive case.
        selectPublicationRequestSubject.OnNext(Unit.Default);

        var eventReceived = false;

        using (EventsStream<PageDownKeyPressed>().Subscribe(_ => eventReceived = true))
        {
            MainViewEvents.PageDownKeyPressed.Publish();

            sut.OnNavigatedFrom(new NavigationParameters());

            Assert.IsFalse(eventReceived);
        }
    }

    [Test]
    public void WhenMainViewPageDownKeyPressedEventReceivedWhilePublicationSelectionIsNotVisible_DoesNotSendCollectionOptionPageDownKeyPressedEvent()
    {
        // The stream completes without emitting, so selection is never requested and the key event
        // must not be passed on.
        _mainCollectionOptionsViewModel
            .SetupGet(x => x.SelectPublicationRequestStream)
            .Returns(Observable.Empty<Unit>());

        // No dialog is showing, so the missing selection request alone decides the outcome.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = new CollectionOptionsViewModel(_container);
        sut.Initialize(new NavigationParameters { { "CollectionId", Guid.NewGuid() } });
        sut.AppearAnimationEndCommand.Execute(null);

        var eventReceived = false;

        using (EventsStream<PageDownKeyPressed>().Subscribe(_ => eventReceived = true))
        {
            MainViewEvents.PageDownKeyPressed.Publish();

            sut.OnNavigatedFrom(new NavigationParameters());

            Assert.IsFalse(eventReceived);
        }
    }

    [Test]
    public void WhenMainViewPageUpKeyPressedEventReceivedWhilePublicationSelectionIsVisible_SendsCollectionOptionPageUpKeyPressedEvent(
        [Values(ShelfViewType.Grid, ShelfViewType.List)] ShelfViewType shelfViewType)
    {
        // These page-up tests repeat the page-down cases, publishing PageUpKeyPressed and
        // listening for the matching event type.
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);

        var selectPublicationRequestSubject = new Subject<Unit>();
        _mainCollectionOptionsViewModel
            .SetupGet(x => x.SelectPublicationRequestStream)
            .Returns(selectPublicationRequestSubject);

        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = new CollectionOptionsViewModel(_container);
        sut.Initialize(new NavigationParameters { { "CollectionId", Guid.NewGuid() } });
        sut.AppearAnimationEndCommand.Execute(null);

        selectPublicationRequestSubject.OnNext(Unit.Default);

        var eventReceived = false;

        using (EventsStream<PageUpKeyPressed>().Subscribe(_ => eventReceived = true))
        {
            MainViewEvents.PageUpKeyPressed.Publish();

            sut.OnNavigatedFrom(new NavigationParameters());

            Assert.IsTrue(eventReceived);
        }
    }

    [Test]
    public void WhenMainViewPageUpKeyPressedEventReceivedWhilePublicationSelectionIsVisibleAndIsShowingDialog_DoesNotSendsCollectionOptionPageUpKeyPressedEvent(
        [Values(ShelfViewType.Grid, ShelfViewType.List)] ShelfViewType shelfViewType)
    {
        _accountSettings.SetupGet(x => x.ShelfViewType).Returns(shelfViewType);

        var selectPublicationRequestSubject = new Subject<Unit>();
        _mainCollectionOptionsViewModel
            .SetupGet(x => x.SelectPublicationRequestStream)
            .Returns(selectPublicationRequestSubject);

        // A dialog showing blocks the page-up forwarding just as it blocks page-down.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        var sut = new CollectionOptionsViewModel(_container);
        sut.Initialize(new NavigationParameters { { "CollectionId", Guid.NewGuid() } });
        sut.AppearAnimationEndCommand.Execute(null);

        selectPublicationRequestSubject.OnNext(Unit.Default);

        var eventReceived = false;

        using (EventsStream<PageUpKeyPressed>().Subscribe(_ => eventReceived = true))
        {
            MainViewEvents.PageUpKeyPressed.Publish();

            sut.OnNavigatedFrom(new NavigationParameters());

            Assert.IsFalse(eventReceived);
        }
    }

    [Test]
    public void WhenMainViewPageUpKeyPressedEventReceivedWhilePublicationSelectionIsNotVisible_DoesNotSendCollectionOptionPageUpKeyPressedEvent()
    {
        // There is no selection request here, so page-up must not be forwarded even though no
        // dialog is showing.
        _mainCollectionOptionsViewModel
            .SetupGet(x => x.SelectPublicationRequestStream)
            .Returns(Observable.Empty<Unit>());

        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        var sut = new CollectionOptionsViewModel(_container);
        sut.Initialize(new NavigationParameters { { "CollectionId", Guid.NewGuid() } });
        sut.AppearAnimationEndCommand.Execute(null);

        var eventReceived = false;

        using (EventsStream<PageUpKeyPressed>().Subscribe(_ => eventReceived = true))
        {
            MainViewEvents.PageUpKeyPressed.Publish();

            sut.OnNavigatedFrom(new NavigationParameters());

            // The flag stays false because nothing was forwarded before OnNavigatedFrom.
            Assert.IsFalse(eventReceived);
        }
    }
}
