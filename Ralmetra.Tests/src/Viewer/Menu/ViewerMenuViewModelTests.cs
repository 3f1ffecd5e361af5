/*
 * Tests for ViewerMenuViewModel: its constructor rejects null in each of the first four arguments,
 * and it forwards the viewer's page-up and page-down key events to the search view events only
 * while search is active and no dialog is showing. Each event test follows the same order. It
 * subscribes to the search view event stream first, then builds a mocked viewer, sets the dialog
 * service's IsShowingDialog, and constructs the view model with a search engine wrapped in Some.
 * It may then activate search, publishes the viewer key event, and checks both the published flag
 * and IsSearchActive.
 */
using System.Reactive.Linq;

using Ralmetra.Core;
using Ralmetra.Core.Epub.Reader.Contracts;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Epub;
using Ralmetra.Events.Viewer;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.Viewer;
using Ralmetra.Viewer.Menu;

using Moq;

using NUnit.Framework;

using Optional;

using Realms;

using EpubPosition = Ralmetra.Core.Epub.EpubPosition;

namespace Ralmetra.Tests.Viewer.Menu;

[TestFixture]
public class ViewerMenuViewModelTests
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private Mock<IViewerNavigationService> _navigationService = null!;
    private Mock<INativeDialogService> _dialogService = null!;
    private Mock<IReaderSettings> _readerSettings = null!;
    private Mock<ISettingsRepository> _settingsRepository = null!;
    private Mock<IRealmFactory> _realmFactory = null!;
    private IContainer _container = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;
    private Realm _realm = null!;

    /// <summary>
    /// Runs after each test and disposes the container, then the realm, then the fake realm
    /// configuration, in that order.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        _container.Dispose();
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void Constructor_FirstArgumentIsMissing_ThrowsArgumentNullException()
    {
        // Only the first argument is null, and the fifth argument is a valid Option.None, so the
        // exception can only come from the nulled argument.
        Assert.Throws<ArgumentNullException>(() =>
        {
            _ = new ViewerMenuViewModel(null!, _container.Resolve<IViewerNavigationService>(), _realmFactory.Object, _dialogService.Object, Option.None<IEpubSearchEngine>());
        });
    }

    [Test]
    public void Constructor_SecondArgumentIsMissing_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() =>
        {
            // The second argument is null while the other three reference arguments are real
            // objects, so the throw pins down the check on the navigation service.
            _ = new ViewerMenuViewModel(new Mock<IViewerViewModel>().Object, null!, _realmFactory.Object, _dialogService.Object, Option.None<IEpubSearchEngine>());
        });
    }

    [Test]
    public void Constructor_ThirdArgumentIsMissing_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() =>
        {
            // The third argument, the realm factory, is the only null here.
            _ = new ViewerMenuViewModel(new Mock<IViewerViewModel>().Object, _container.Resolve<IViewerNavigationService>(), null!, _dialogService.Object, Option.None<IEpubSearchEngine>());
        });
    }

    [Test]
    public void Constructor_ForthAgumentIsMissing_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() =>
        {
            // The fourth argument, the dialog service, is the only null here.
            _ = new ViewerMenuViewModel(new Mock<IViewerViewModel>().Object, _container.Resolve<IViewerNavigationService>(), _realmFactory.Object, null!, Option.None<IEpubSearchEngine>());
        });
    }

    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldPublishViewerSearchViewEventsPageDownKeyPressed_WhenIsSearchActive()
    {
        // Arrange
        var wasEventPublished = false;
        // The subscription is made before the view model exists, so an event published at any
        // point in the test is caught. Take(1) ends the subscription after the first event. The
        // using disposes it at the end of the test, because the EventsHub stream is reached
        // through static members and would otherwise outlive the test.
        using var subscription = EventsHub.EventsStream<ViewerSearchViewEvents.PageDownKeyPressed>()
                                          .Take(1)
                                          .Subscribe(_ => wasEventPublished = true);

        var mockBookPositionHistory = new Mock<IViewerBookPositionHistory>();
        // LastPosition is set up to return an empty Option, so the view model reads an explicit
        // "no position" from the mocked history.
        mockBookPositionHistory.Setup(x => x.LastPosition).Returns(Option.None<EpubPosition>());

        var mockViewModel = new Mock<IViewerViewModel>();
        mockViewModel.Setup(x => x.BookPositionHistory).Returns(mockBookPositionHistory.Object);

        var mockOptionEpubSearchEngine = new Mock<IEpubSearchEngine>();
        // No dialog showing is the condition under which forwarding is expected to happen.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        // The search engine is wrapped in Some so that ActivateSearchCommand has an engine to work
        // with. The view model is disposed by using at the end of the test.
        using var sut = new ViewerMenuViewModel(mockViewModel.Object, _container.Resolve<IViewerNavigationService>(), _realmFactory.Object, _dialogService.Object, mockOptionEpubSearchEngine.Object.Some());

        // Act
        sut.ActivateSearchCommand.Execute(null);
        // Published after search is activated, so IsSearchActive is already true when the key
        // event arrives. The assertions follow directly, so the test relies on the forwarded event
        // being delivered synchronously.
        ViewerEvents.PageDownKeyPressed.Publish();

        // Assert
        Assert.Multiple(() =>
        {
            // Both checks run together so that a failure reports whether forwarding or activation
            // went wrong.
            Assert.IsTrue(wasEventPublished);
            Assert.IsTrue(sut.IsSearchActive);
        });
    }

    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldNotPublishViewerSearchViewEventsPageDownKeyPressed_WhenIsSearchActiveAndIsShowingDialog()
    {
        // Arrange
        var wasEventPublished = false;
        using var subscription = EventsHub.EventsStream<ViewerSearchViewEvents.PageDownKeyPressed>()
                                          .Take(1)
                                          .Subscribe(_ => wasEventPublished = true);

        var mockBookPositionHistory = new Mock<IViewerBookPositionHistory>();
        mockBookPositionHistory.Setup(x => x.LastPosition).Returns(Option.None<EpubPosition>());

        var mockViewModel = new Mock<IViewerViewModel>();
        mockViewModel.Setup(x => x.BookPositionHistory).Returns(mockBookPositionHistory.Object);

        var mockOptionEpubSearchEngine = new Mock<IEpubSearchEngine>();
        // The dialog is reported as showing, which should block forwarding even though search will
        // be active.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        using var sut = new ViewerMenuViewModel(mockViewModel.Object, _container.Resolve<IViewerNavigationService>(), _realmFactory.Object, _dialogService.Object, mockOptionEpubSearchEngine.Object.Some());

        // Act
        sut.ActivateSearchCommand.Execute(null);
        ViewerEvents.PageDownKeyPressed.Publish();

        // Assert
        Assert.Multiple(() =>
        {
            // The flag stays false because the dialog suppresses forwarding.
            Assert.IsFalse(wasEventPublished);
            // IsSearchActive is still true, which shows the block came from the dialog and not
            // from search being off.
            Assert.IsTrue(sut.IsSearchActive);
        });
    }

    [Test]
    public void ViewerEventsPageUpKeyPressed_ShouldPublishViewerSearchViewEventsPageUpKeyPressed_WhenIsSearchActive()
    {
        // Arrange
        var wasEventPublished = false;
        // This subscription watches the page-up search event instead of the page-down one. It is
        // disposed and limited to one event in the same way as in the page-down tests.
        using var subscription = EventsHub.EventsStream<ViewerSearchViewEvents.PageUpKeyPressed>()
                                          .Take(1)
                                          .Subscribe(_ => wasEventPublished = true);

        var mockBookPositionHistory = new Mock<IViewerBookPositionHistory>();
        mockBookPositionHistory.Setup(x => x.LastPosition).Returns(Option.None<EpubPosition>());

        var mockViewModel = new Mock<IViewerViewModel>();
        mockViewModel.Setup(x => x.BookPositionHistory).Returns(mockBookPositionHistory.Object);

        var mockOptionEpubSearchEngine = new Mock<IEpubSearchEngine>();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        using var sut = new ViewerMenuViewModel(mockViewModel.Object, _container.Resolve<IViewerNavigationService>(), _realmFactory.Object, _dialogService.Object, mockOptionEpubSearchEngine.Object.Some());

        // Act
        sut.ActivateSearchCommand.Execute(null);
        // Mirrors the page-down case: search is active and no dialog is showing, so the page-up
        // event should be forwarded.
        ViewerEvents.PageUpKeyPressed.Publish();

        // Assert
        Assert.Multiple(() =>
        {
            Assert.IsTrue(wasEventPublished);
            Assert.IsTrue(sut.IsSearchActive);
        });
    }



    [Test]
    public void ViewerEventsPageUpKeyPressed_ShouldNotPublishViewerSearchViewEventsPageUpKeyPressed_WhenIsSearchActiveAndIsShowingDialog()
    {
        // Arrange
        var wasEventPublished = false;
        using var subscription = EventsHub.EventsStream<ViewerSearchViewEvents.PageUpKeyPressed>()
                                          .Take(1)
                                          .Subscribe(_ => wasEventPublished = true);

        var mockBookPositionHistory = new Mock<IViewerBookPositionHistory>();
        mockBookPositionHistory.Setup(x => x.LastPosition).Returns(Option.None<EpubPosition>());

        var mockViewModel = new Mock<IViewerViewModel>();
        mockViewModel.Setup(x => x.BookPositionHistory).Returns(mockBookPositionHistory.Object);

        var mockOptionEpubSearchEngine = new Mock<IEpubSearchEngine>();
        // With a dialog showing, the page-up event should not be forwarded.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        using var sut = new ViewerMenuViewModel(mockViewModel.Object, _container.Resolve<IViewerNavigationService>(), _realmFactory.Object, _dialogService.Object, mockOptionEpubSearchEngine.Object.Some());

        // Act
        sut.ActivateSearchCommand.Execute(null);
        ViewerEvents.PageUpKeyPressed.Publish();

        // Assert
        Assert.Multiple(() =>
        {
            Assert.IsFalse(wasEventPublished);
            Assert.IsTrue(sut.IsSearchActive);
        });
    }

    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldNotPublishViewerSearchViewEventsPageDownKeyPressed_WhenIsSearchNotActive()
    {
        // Arrange
        var wasEventPublished = false;
        using var subscription = EventsHub.EventsStream<ViewerSearchViewEvents.PageDownKeyPressed>()
                                          .Take(1)
                                          .Subscribe(_ => wasEventPublished = true);

        var mockBookPositionHistory = new Mock<IViewerBookPositionHistory>();
        mockBookPositionHistory.Setup(x => x.LastPosition).Returns(Option.None<EpubPosition>());

        var mockViewModel = new Mock<IViewerViewModel>();
        mockViewModel.Setup(x => x.BookPositionHistory).Returns(mockBookPositionHistory.Object);

        var mockOptionEpubSearchEngine = new Mock<IEpubSearchEngine>();
        // No dialog is showing, so the only thing that prevents forwarding here is that search is
        // never activated.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        using var sut = new ViewerMenuViewModel(mockViewModel.Object, _container.Resolve<IViewerNavigationService>(), _realmFactory.Object, _dialogService.Object, mockOptionEpubSearchEngine.Object.Some());

        // Act
        ViewerEvents.PageDownKeyPressed.Publish();

        // Assert
        Assert.Multiple(() =>
        {
            // ActivateSearchCommand is never executed in this test, so the viewer key event should
            // not reach the search view.
            Assert.IsFalse(wasEventPublished);
            // This confirms that publishing the key event alone does not switch search on.
            Assert.IsFalse(sut.IsSearchActive);
        });
    }

    [Test]
    public void ViewerEventsPageUpKeyPressed_ShouldNotPublishViewerSearchViewEventsPageUpKeyPressed_WhenIsSearchNotActive()
    {
        // Arrange
        var wasEventPublished = false;
        using var subscription = EventsHub.EventsStream<ViewerSearchViewEvents.PageUpKeyPressed>()
                                          .Take(1)
                                          .Subscribe(_ => wasEventPublished = true);

        var mockBookPositionHistory = new Mock<IViewerBookPositionHistory>();
        mockBookPositionHistory.Setup(x => x.LastPosition).Returns(Option.None<EpubPosition>());

        var mockViewModel = new Mock<IViewerViewModel>();
        mockViewModel.Setup(x => x.BookPositionHistory).Returns(mockBookPositionHistory.Object);

        var mockOptionEpubSearchEngine = new Mock<IEpubSearchEngine>();
        // No dialog is showing and search is not activated, matching the page-down inactive case.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        using var sut = new ViewerMenuViewModel(mockViewModel.Object, _container.Resolve<IViewerNavigationService>(), _realmFactory.Object, _dialogService.Object, mockOptionEpubSearchEngine.Object.Some());

        // Act
        ViewerEvents.PageUpKeyPressed.Publish();

        // Assert
        Assert.Multiple(() =>
        {
            // As in the page-down inactive test, the event is not forwarded and search stays
            // inactive.
            Assert.IsFalse(wasEventPublished);
            Assert.IsFalse(sut.IsSearchActive);
        });
    }
}
