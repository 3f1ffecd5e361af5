/*
 * NUnit tests for PlayerTocViewModel: its constructor and OnShow argument checks, how the update
 * id passed to OnShow adds or removes the Update tab, how OnHide shrinks the tab list, when
 * CloseStream fires, how SwitchTabCommand changes the selection, and how page up and page down key
 * events from the player view are forwarded to the chapter or bookmark events. Each test builds
 * its own view model from the shared container field, and most dispose it when they finish.
 * TearDown releases the Realm and its fake config after every test. The key-forwarding tests
 * subscribe to EventsHub streams before acting and stub the dialog service's IsShowingDialog to
 * choose whether forwarding is expected.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events.Player;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Player;
using Ralmetra.Player.Toc;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;

namespace Ralmetra.Tests.Player.ToC;

[TestFixture]
public class PlayerTocViewModelTests
{
    /// <summary>
    /// Passed as the title to OnShow and as the label of hand-built SelectableItem tabs; its text
    /// is never asserted.
    /// </summary>
    private const string Title = "Title";

    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    /// <summary>
    /// Container handed to every PlayerTocViewModel under test, plus the Realm objects that
    /// TearDown disposes after each test.
    /// </summary>
    private IContainer _container = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;
    private Realm _realm = null!;

    /// <summary>
    /// Mocks of the services the view model may use; in the shown tests only _dialogService is
    /// configured, through IsShowingDialog.
    /// </summary>
    private Mock<IRealmFactory> _realmFactory = null!;
    private Mock<IAudioDownloadService> _audioDownloadService = null!;
    private Mock<IRalmetraPlaybackService> _ralmetraPlaybackService = null!;
    private Mock<INetworkDownloadPermissionHandler> _networkDownloadPermissionHandler = null!;
    private Mock<IAudioChapterListModel> _audioChapterListModel = null!;
    private Mock<IAudioBookmarksViewModel> _audioBookmarksViewModel = null!;
    private Mock<IAudioUpdateViewModel> _audioUpdateViewModel = null!;
    private Mock<INativeDialogService> _dialogService = null!;

    [TearDown]
    public void TearDown()
    {
        // The Realm is disposed before the fake config, so the config is released last.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void Constructor_ContainerIsNull_ThrowsArgumentNullException()
    {
        // A null container is rejected by the constructor.
        Assert.Throws<ArgumentNullException>(() => new PlayerTocViewModel(null!));
    }

    [Test]
    public void Constructor_ConstructorCall_TabsDataInitialised()
    {
        using var sut = new PlayerTocViewModel(_container);

        Assert.Multiple(() =>
        {
            // Before OnShow there are 2 TocTabs but 3 Tab view models, and Chapters is selected.
            Assert.AreEqual(2, sut.TocTabs.Count());
            Assert.AreEqual(3, sut.Tabs.Count());
            Assert.AreEqual(PlayerTocTab.Chapters, sut.SelectedTab.Item);
        });
    }

    [Test]
    public void OnShow_TitleIsNull_ThrowsArgumentNullException()
    {
        using var sut = new PlayerTocViewModel(_container);

        // Only the title is null here; the other arguments are valid, so the exception comes from
        // the title check.
        Assert.Throws<ArgumentNullException>(() => sut.OnShow(Guid.NewGuid(), null!, Option.None<Guid>()));
    }

    [Test]
    public void OnShow_NoLectorUpdate_DataIsSet()
    {
        // try/finally rather than using, so Dispose still runs when an assertion inside
        // Assert.Multiple fails.
        var sut = new PlayerTocViewModel(_container);
        try
        {
            sut.OnShow(Guid.NewGuid(), Title, Option.None<Guid>());

            Assert.Multiple(() =>
            {
                Assert.AreEqual(2, sut.TocTabs.Count());
                
                // With Option.None as the update id, Tabs drops from the 3 seen after construction
                // to 2.
                Assert.AreEqual(2, sut.Tabs.Count());
                // Neither list contains the update entry: Tabs has no AudioUpdateViewModel and
                // TocTabs has no Update item.
                Assert.False(sut.Tabs.Any(x => x is AudioUpdateViewModel));
                Assert.False(sut.TocTabs.Any(x => x.Item == PlayerTocTab.Update));

                Assert.AreEqual(PlayerTocTab.Chapters, sut.SelectedTab.Item);
            });
        }
        finally
        {
            sut.Dispose();
        }
    }

    [Test]
    public void OnShow_LectorUpdate_DataIsSet()
    {
        var sut = new PlayerTocViewModel(_container);
        try
        {
            // A Some update id gives 3 TocTabs and 3 Tabs, including the Update tab and its
            // AudioUpdateViewModel.
            sut.OnShow(Guid.NewGuid(), Title, Option.Some(Guid.NewGuid()));

            Assert.Multiple(() =>
            {
                Assert.AreEqual(3, sut.TocTabs.Count());
                
                Assert.AreEqual(3, sut.Tabs.Count());
                Assert.True(sut.Tabs.Any(x => x is AudioUpdateViewModel));
                Assert.True(sut.TocTabs.Any(x => x.Item == PlayerTocTab.Update));
                
                Assert.AreEqual(PlayerTocTab.Chapters, sut.SelectedTab.Item);
            });
        }
        finally
        {
            sut.Dispose();
        }
    }

    [Test]
    public void OnHide_AfterLectorUpdate_DataIsSet()
    {
        var sut = new PlayerTocViewModel(_container);
        try
        {
            sut.OnShow(Guid.NewGuid(), Title, Option.Some(Guid.NewGuid()));

            Assert.Multiple(() =>
            {
                Assert.AreEqual(3, sut.TocTabs.Count());
                
                Assert.AreEqual(3, sut.Tabs.Count());
                Assert.True(sut.Tabs.Any(x => x is AudioUpdateViewModel));
                Assert.True(sut.TocTabs.Any(x => x.Item == PlayerTocTab.Update));
                
                Assert.AreEqual(PlayerTocTab.Chapters, sut.SelectedTab.Item);
            });

            // OnHide after an update-enabled OnShow removes the Update entry, taking TocTabs from
            // 3 back to 2.
            sut.OnHide();

            Assert.AreEqual(2, sut.TocTabs.Count());
        }
        finally
        {
            sut.Dispose();
        }
    }

    [Test]
    public void UpdateToLector_UserUpdatesToLector_ViewIsClosed()
    {
        using var sut = new PlayerTocViewModel(_container);
        sut.OnShow(Guid.NewGuid(), Title, Option.Some(Guid.NewGuid()));
        // Checks that the Update tab exists before the event is published.
        Assert.AreEqual(3, sut.TocTabs.Count());

        var closeStreamEventPublished = false;
        // Observation and subscription both use the provider's Immediate scheduler, so the flag is
        // expected to be set by the time the assertion runs.
        sut.CloseStream.ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(_ => closeStreamEventPublished = true);

        // The UpdateToLector event is published through its static entry point rather than through
        // the view model; its payload carries no content info, and the test checks only that
        // CloseStream emits.
        AudioUpdateEvents.UpdateToLector.Publish(AudioContentInfo.NoContentInfo());

        Assert.True(closeStreamEventPublished);
    }

    [Test]
    public void GoBackCommand_CommandCalled_CloseStreamEventPublished()
    {
        using var sut = new PlayerTocViewModel(_container);
        var closeStreamEventPublished = false;
        sut.CloseStream.ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(_ => closeStreamEventPublished = true);

        // The command is executed with a null parameter, and the CloseStream subscription above
        // records the emission.
        sut.GoBackCommand.Execute(null);

        Assert.True(closeStreamEventPublished);
    }

    /// <summary>
    /// Each of the three tabs is selected once, which works because OnShow below receives an update
    /// id.
    /// </summary>
    [TestCase(PlayerTocTab.Chapters)]
    [TestCase(PlayerTocTab.Bookmarks)]
    [TestCase(PlayerTocTab.Update)]
    public void SwitchTabCommand_ThreeTabs_PropertiesAreUpdated(PlayerTocTab playerTocTab)
    {
        using var sut = new PlayerTocViewModel(_container);
        sut.OnShow(Guid.NewGuid(), Title, Option.Some(Guid.NewGuid()));
        Assert.AreEqual(PlayerTocTab.Chapters, sut.SelectedTab.Item);

        // The tab to select is taken from TocTabs, so the instance passed is one the view model
        // itself created.
        sut.SwitchTabCommand.Execute(sut.TocTabs.First(x => x.Item == playerTocTab));


        Assert.AreEqual(playerTocTab, sut.SelectedTab.Item);
    }

    [Test]
    public void SwitchTabCommand_TwoTabsSwitchTabToNonExistingTab_InvalidOperationExceptionIsThrown()
    {
        using var sut = new PlayerTocViewModel(_container);
        // With no update id, only Chapters and Bookmarks are in TocTabs, so no Update entry exists
        // to switch to.
        sut.OnShow(Guid.NewGuid(), Title, Option.None<Guid>());
        Assert.AreEqual(PlayerTocTab.Chapters, sut.SelectedTab.Item);

        Assert.Throws<InvalidOperationException>(() => sut.SwitchTabCommand.Execute(sut.TocTabs.First(x => x.Item == PlayerTocTab.Update)));
    }

    [Test]
    public void PlayerViewEventsPageDownKeyPressed_ShouldPublishAudioChapterEventsPageDownKeyPressed_WhenAudioChapterTabIsSelected()
    {
        // The flag is set by the EventsHub subscription below and read at the end of the test.
        bool wasEventPublished = false;
        // IsShowingDialog is false, so no dialog prevents forwarding the key press.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        // The subscription is made before the view model exists; Take(1) stops after the first
        // event, and using disposes it when the test ends.
        using var s = EventsHub.EventsStream<AudioChapterEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => { wasEventPublished = true; });
        using var sut = new PlayerTocViewModel(_container);
        // A freshly built SelectableItem is passed, not one from TocTabs, and OnShow is never
        // called before this.
        sut.SwitchTabCommand.Execute(new SelectableItem<PlayerTocTab>(PlayerTocTab.Chapters, Title, false));


        // Publishing the player-level key event should lead the view model to republish it as the
        // chapter-list event.
        PlayerViewEvents.PageDownKeyPressed.Publish();


        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void PlayerViewEventsPageDownKeyPressed_ShouldNotPublishAudioChapterEventsPageDownKeyPressed_WhenAudioChapterTabIsSelectedAndIsShowingDialog()
    {
        bool wasEventPublished = false;
        // IsShowingDialog returns true, which should stop the key press from reaching the chapter
        // list.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        using var s = EventsHub.EventsStream<AudioChapterEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => { wasEventPublished = true; });
        using var sut = new PlayerTocViewModel(_container);
        sut.SwitchTabCommand.Execute(new SelectableItem<PlayerTocTab>(PlayerTocTab.Chapters, Title, false));


        PlayerViewEvents.PageDownKeyPressed.Publish();


        // The flag stays false because no chapter page-down event reaches the subscription.
        Assert.IsFalse(wasEventPublished);
    }

    [Test]
    public void PlayerViewEventsPageUpKeyPressed_ShouldPublishAudioChapterEventsPageUpKeyPressed_WhenAudioChapterTabIsSelected()
    {
        bool wasEventPublished = false;
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        // Same setup as the page-down case, but the test listens for the chapter list's page-up
        // event.
        using var s = EventsHub.EventsStream<AudioChapterEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => { wasEventPublished = true; });
        using var sut = new PlayerTocViewModel(_container);
        sut.SwitchTabCommand.Execute(new SelectableItem<PlayerTocTab>(PlayerTocTab.Chapters, Title, false));


        PlayerViewEvents.PageUpKeyPressed.Publish();


        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void PlayerViewEventsPageUpKeyPressed_ShouldNotPublishAudioChapterEventsPageUpKeyPressed_WhenAudioChapterTabIsSelectedAndIsShowingDialog()
    {
        bool wasEventPublished = false;
        // A dialog is shown here, so forwarding is not expected.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        using var s = EventsHub.EventsStream<AudioChapterEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => { wasEventPublished = true; });
        using var sut = new PlayerTocViewModel(_container);
        sut.SwitchTabCommand.Execute(new SelectableItem<PlayerTocTab>(PlayerTocTab.Chapters, Title, false));


        PlayerViewEvents.PageUpKeyPressed.Publish();


        Assert.IsFalse(wasEventPublished);
    }

    [Test]
    public void PlayerViewEventsPageDownKeyPressed_ShouldPublishAudioBookmarkEventsPageDownKeyPressed_WhenBookmarksTabIsSelected()
    {
        bool wasEventPublished = false;
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        // With Bookmarks selected, the page-down press should be republished on the bookmark event
        // stream, not the chapter one.
        using var s = EventsHub.EventsStream<AudioBookmarkEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => { wasEventPublished = true; });
        using var sut = new PlayerTocViewModel(_container);
        sut.SwitchTabCommand.Execute(new SelectableItem<PlayerTocTab>(PlayerTocTab.Bookmarks, Title, false));


        PlayerViewEvents.PageDownKeyPressed.Publish();


        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void PlayerViewEventsPageDownKeyPressed_ShouldNotPublishAudioBookmarkEventsPageDownKeyPressed_WhenBookmarksTabIsSelectedAndIsShowingDialog()
    {
        bool wasEventPublished = false;
        // Same as the Bookmarks page-down case, but a dialog is showing, which should block
        // forwarding.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        using var s = EventsHub.EventsStream<AudioBookmarkEvents.PageDownKeyPressed>().Take(1).Subscribe(_ => { wasEventPublished = true; });
        using var sut = new PlayerTocViewModel(_container);
        sut.SwitchTabCommand.Execute(new SelectableItem<PlayerTocTab>(PlayerTocTab.Bookmarks, Title, false));


        PlayerViewEvents.PageDownKeyPressed.Publish();


        Assert.IsFalse(wasEventPublished);
    }

    [Test]
    public void PlayerViewEventsPageUpKeyPressed_ShouldPublishAudioBookmarkEventsPageUpKeyPressed_WhenBookmarksTabIsSelected()
    {
        bool wasEventPublished = false;
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        // The test listens for the bookmark page-up event while Bookmarks is selected and no
        // dialog is open.
        using var s = EventsHub.EventsStream<AudioBookmarkEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => { wasEventPublished = true; });
        using var sut = new PlayerTocViewModel(_container);
        sut.SwitchTabCommand.Execute(new SelectableItem<PlayerTocTab>(PlayerTocTab.Bookmarks, Title, false));


        PlayerViewEvents.PageUpKeyPressed.Publish();


        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void PlayerViewEventsPageUpKeyPressed_ShouldNotPublishAudioBookmarkEventsPageUpKeyPressed_WhenBookmarksTabIsSelectedAndIsShowingDialog()
    {
        bool wasEventPublished = false;
        // Bookmarks page-up with a dialog showing; the bookmark stream must stay silent.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        using var s = EventsHub.EventsStream<AudioBookmarkEvents.PageUpKeyPressed>().Take(1).Subscribe(_ => { wasEventPublished = true; });
        using var sut = new PlayerTocViewModel(_container);
        sut.SwitchTabCommand.Execute(new SelectableItem<PlayerTocTab>(PlayerTocTab.Bookmarks, Title, false));


        PlayerViewEvents.PageUpKeyPressed.Publish();


        // With a dialog open, no bookmark page-up event is published, so the flag stays false.
        Assert.IsFalse(wasEventPublished);
    }
}
