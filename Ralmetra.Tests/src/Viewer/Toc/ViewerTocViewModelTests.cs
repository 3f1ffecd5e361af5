/*
 * Tests that ViewerTocViewModel forwards the viewer's page-up and page-down key events to the
 * event type of whichever tab is selected (chapters, bookmarks or quotes), and holds them back
 * while the dialog service reports an open dialog. Every key test follows the same order: set the
 * dialog mock's IsShowingDialog answer, subscribe to the tab-specific stream on the shared
 * EventsHub, build the view model, switch its tab through SwitchTabCommand, publish the viewer key
 * event, then check a captured flag. The subscription must exist before the publish, because the
 * flag is only set from the subscription's callback.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events.Viewer;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer.Toc;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Viewer.Toc;

/// <summary>
/// NUnit creates one instance of this fixture and reuses it for all its tests, so readonly fields
/// keep their value across tests while SetUp resets the mutable ones.
/// </summary>
[TestFixture]
public class ViewerTocViewModelTests
{
    /// <summary>
    /// Used both as the view model's title and as the label of every tab item passed to
    /// SwitchTabCommand; the tests depend only on the tab value, not on this text.
    /// </summary>
    private const string Title = "title";
    /// <summary>
    /// Created once per fixture instance, so every test passes the same publication id wrapped in
    /// Some.
    /// </summary>
    private readonly Guid _publicationId = Guid.NewGuid();
    /// <summary>
    /// None of these settings, bookmark or quote mocks gets a setup in this class, so any code that
    /// uses them would see a null field.
    /// </summary>
    private Mock<ISettingsReader> _settingsReader;
    private Mock<IReaderSettings> _readerSettings;
    private Mock<IBookmarkListViewModel> _bookmarkListViewModel;
    private Mock<IQuoteListViewModel> _quoteListViewModel;
    private Mock<INativeDialogService> _dialogService;

    /// <summary>
    /// Apart from the dialog service mock, the mocks above and this container are never assigned in
    /// this class, and the view model does not get any of them through its constructor;
    /// IsShowingDialog setups only count if they reach the same instance the view model resolves.
    /// </summary>
    private IContainer _container;
    /// <summary>
    /// Wraps the singleton instance of the immediate schedule provider, which this class never
    /// reads.
    /// </summary>
    private readonly IScheduleProvider _scheduleProvider = ImmediateScheduleProvider.Instance;

    /// <summary>
    /// Runs before each test, so every test gets a fresh dialog mock with no setups carried over
    /// from an earlier test.
    /// </summary>
    [SetUp]
    public void SetUp()
    {
        // With no setup, Moq's default loose behaviour makes IsShowingDialog return false, which
        // is why each key test sets it explicitly.
        _dialogService = new Mock<INativeDialogService>();
    }

    [Test]
    public void CtorHasNullGuards()
    {
        // Delegates to the shared test helper, which receives the view model type and handles
        // every one of its constructors.
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(ViewerTocViewModel));
    }

    /// <summary>
    /// Positive case: with no dialog showing and the chapter tab selected, a viewer page-down must
    /// arrive as a chapter page-down.
    /// </summary>
    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldPublishEbookChapterEventsPageDownKeyPressed_WhenEbookChapterTabIsSelected()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        bool wasEventPublished = false;

        // Take(1) completes the stream after the first matching event, and the using disposes the
        // subscription at the end of the test so it cannot set flags in later tests.
        using var _ = EventsHub.EventsStream<EbookChapterEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        // The view model is built after the subscription and is disposed when the test returns;
        // its constructor takes only these three arguments.
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        // Selecting the tab before publishing matters, since the selected tab decides which event
        // type the key press becomes.
        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.EbookChapter, Title));
        // Published synchronously here, so the flag is already set by the time the assert runs.
        ViewerEvents.PageDownKeyPressed.Publish();

        Assert.IsTrue(wasEventPublished);
    }

    /// <summary>
    /// Negative twin of the previous test; only the IsShowingDialog answer differs, so a true
    /// result must block forwarding.
    /// </summary>
    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldNotPublishEbookChapterEventsPageDownKeyPressed_WhenEbookChapterTabIsSelectedAndDialogIsShowing()
    {
        // The view model never receives this mock through its constructor, so this answer can only
        // affect the result through the dialog service instance the view model resolves.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookChapterEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.EbookChapter, Title));
        ViewerEvents.PageDownKeyPressed.Publish();

        // Passes only if no chapter page-down was published between the subscription and this
        // point.
        Assert.IsFalse(wasEventPublished);
    }

    [Test]
    public void ViewerEventsPageUpKeyPressed_ShouldPublishEbookChapterEventsPageUpKeyPressed_WhenEbookChapterTabIsSelected()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookChapterEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.EbookChapter, Title));
        ViewerEvents.PageUpKeyPressed.Publish();

        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void ViewerEventsPageUpKeyPressed_ShouldNotPublishEbookChapterEventsPageUpKeyPressed_WhenEbookChapterTabIsSelectedAndIsShowingDialog()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookChapterEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.EbookChapter, Title));
        ViewerEvents.PageUpKeyPressed.Publish();

        Assert.IsFalse(wasEventPublished);
    }

    /// <summary>
    /// Same pattern as the chapter tests, but the Bookmarks tab must route to bookmark events
    /// rather than chapter events.
    /// </summary>
    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldPublishEbookBookmarkEventsPageDownKeyPressed_WhenBookmarksTabIsSelected()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookBookmarkEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        // Switching to Bookmarks means a chapter-stream listener would no longer be the target;
        // only the bookmark stream is watched here.
        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.Bookmarks, Title));
        ViewerEvents.PageDownKeyPressed.Publish();

        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldNotPublishEbookBookmarkEventsPageDownKeyPressed_WhenBookmarksTabIsSelectedAndIsShowingDialog()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookBookmarkEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.Bookmarks, Title));
        ViewerEvents.PageDownKeyPressed.Publish();

        Assert.IsFalse(wasEventPublished);
    }

    [Test]
    public void ViewerEventsPageUpKeyPressed_ShouldPublishEbookBookmarkEventsPageUpKeyPressed_WhenBookmarksTabIsSelected()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookBookmarkEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.Bookmarks, Title));
        ViewerEvents.PageUpKeyPressed.Publish();

        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void ViewerEventsPageUpKeyPressed_ShouldNotPublishEbookBookmarkEventsPageUpKeyPressed_WhenBookmarksTabIsSelectedAndIsShowingDialog()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookBookmarkEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.Bookmarks, Title));
        ViewerEvents.PageUpKeyPressed.Publish();

        Assert.IsFalse(wasEventPublished);
    }

    /// <summary>
    /// Quotes tab routing for page-down, with the same setup order as the other tab tests.
    /// </summary>
    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldPublishEbookQuoteEventsPageDownKeyPressed_WhenQuotesTabIsSelected()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookQuoteEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        // Quotes is the third tab value exercised; each test selects exactly one tab on a freshly
        // built view model.
        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.Quotes, Title));
        ViewerEvents.PageDownKeyPressed.Publish();

        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void ViewerEventsPageDownKeyPressed_ShouldNotPublishEbookQuoteEventsPageDownKeyPressed_WhenQuotesTabIsSelectedAndIsShowingDialog()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookQuoteEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.Quotes, Title));
        ViewerEvents.PageDownKeyPressed.Publish();

        Assert.IsFalse(wasEventPublished);
    }

    /// <summary>
    /// Page-up on the Quotes tab must be held back while a dialog is showing, like the other
    /// blocked cases.
    /// </summary>
    [Test]
    public void ViewerEventsPageUpKeyPressed_ShouldNotPublishEbookQuoteEventsPageUpKeyPressed_WhenQuotesTabIsSelectedAndIsShowingDialog()
    {
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);

        bool wasEventPublished = false;

        using var _ = EventsHub.EventsStream<EbookQuoteEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => wasEventPublished = true);
        using var viewModel = new ViewerTocViewModel(
            _publicationId.Some(),
            Option.None<ViewerTocItemModel>(),
            Title);

        // The tab is selected before the key press so that the dialog check, not an unselected
        // tab, is what this assertion exercises.
        viewModel.SwitchTabCommand.Execute(new SelectableItem<ViewerTocTab>(ViewerTocTab.Quotes, Title));
        ViewerEvents.PageUpKeyPressed.Publish();

        Assert.IsFalse(wasEventPublished);
    }
}
