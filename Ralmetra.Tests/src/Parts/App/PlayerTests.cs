using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Microsoft.Maui;
using IContainer = Ralmetra.Mobile.IoC.IContainer;
using Microsoft.Maui.Controls;
using Optional;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.Epub;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Utils.Client;
using ILogService = Ralmetra.Core.Utils.Client.Log.ILogService;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Position;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.Navigation;
using Ralmetra.Player;
using Ralmetra.Player.Toc;
using System.Reflection;
using PublicationModel = Ralmetra.Mobile.Db.Publications.Models.Publication;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The audiobook player in the app as the Android head starts it: the app's container and
/// navigation, the player page and view model, the app's playback over the audio player on the
/// BASS stand-in, the app's database (one per process, as ReaderTests'), which holds the audiobook
/// (two 10-second chapter files) and its e-book. The audio mapping, the audio downloads, the
/// position sync and the sync requests are given by mocks.
/// </summary>
public partial class PlayerTests
{
    private static readonly string Folder = Directory.CreateTempSubdirectory("player").FullName;
    private static readonly FieldInfo HeldRealm = typeof(RealmHolder).GetField("_instanceOrNone", BindingFlags.NonPublic | BindingFlags.Static);
    private static readonly IRealmConfig Database = new FakeRealmConfig();
    private object _heldRealm;
    private Mock<ISyncRequestController> _syncRequests;
    private Guid _audiobookId;
    private Guid _ebookId;
    private Ralmetra.App _app;

    /// <summary>The head's playback: no audio focus, foreground service or Bluetooth on this host.</summary>
    private sealed class HeadPlaybackService : RalmetraPlaybackService
    {
        public HeadPlaybackService(IContainer container) : base(container)
        {
        }

        public override void StopAudioService() { }

        public override void StartAudioService() { }

        public override void ObserveBluetoothConnection() { }

        public override void StopObserveBluetoothConnection() { }

        public override void DropAudioFocus() { }
    }

    /// <summary>What DroidContainerIniter registers for the player, and the mocked audiobook.</summary>
    private sealed class Head : IPlatformInitializer
    {
        private readonly PlayerTests _test;

        public Head(PlayerTests test) => _test = test;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid));
            container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Sync.ICountryService>());
            container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Common.Platform.IDatabasePathProvider>());
            container.RegisterConstant(Mock.Of<IScheduleProvider>(s => s.UiScheduler == Scheduler.Immediate && s.TaskPool == Scheduler.Default && s.Immediate == Scheduler.Immediate));
            container.RegisterConstant(Mock.Of<ILogService>());
            container.RegisterConstant(Mock.Of<Core.AudioPlayer.Services.ILogService>());
            container.RegisterConstant<IAudioLibrary>(BassAudioLibrary.Instance);
            container.RegisterConstant(Mock.Of<INativeNavigationService>());
            container.RegisterConstant(Mock.Of<IPlayerNavigationService>());
            container.RegisterConstant(Mock.Of<Ralmetra.Dialogs.INativeDialogService>());
            container.RegisterConstant(Mock.Of<Ralmetra.Handlers.IRevertActionHandler>());
            var playback = new Lazy<HeadPlaybackService>(() => new HeadPlaybackService(container));
            container.RegisterType<IRalmetraPlaybackService>(() => playback.Value);
            container.RegisterConstant(Mock.Of<IAudioDownloadService>(d =>
                d.DownloadEventStream == Observable.Never<DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>()));
            container.RegisterConstant(Mock.Of<IPositionSyncService>());
            container.RegisterConstant(Mock.Of<Ralmetra.Controls.OnBoarding.IOnBoardingService>());
            container.RegisterConstant(Mock.Of<IScreenInfo>(s => s.ScaledSize == new Microsoft.Maui.Graphics.Size(400, 800)));
            container.RegisterConstant(Mock.Of<IAppOrientationService>(o => o.OrientationStream == Observable.Never<ViewportOrientation>()));
            container.RegisterConstant(Database);
            container.RegisterConstant(_test._syncRequests.Object);
            var files = new Mock<IPublicationFileService>();
            files.Setup(f => f.OpenAudioMapping(It.IsAny<IAudiobook>())).Returns(() => Option.Some(CreateMapping()));
            container.RegisterConstant(files.Object);
        }
    }

    private static string ChapterFile(int index)
    {
        var path = Path.Combine(Folder, $"chapter{index}.mp3");
        // A 10-second "MP3": one MPEG-1 layer III frame header (128 kbit/s) and silence.
        var data = new byte[160000];
        new byte[] { 0xFF, 0xFB, 0x90, 0x44 }.CopyTo(data, 0);
        File.WriteAllBytes(path, data);
        return path;
    }

    /// <summary>The audiobook, its chapters and its e-book (a synchrobook's), stored as the app's downloads leave them.</summary>
    private void StoreAudiobook()
    {
        var ebook = new PublicationModel { RemoteId = 5, ContentTypeValue = (int)ContentType.Ebook, DownloadProgress = 100 };
        var audiobook = new PublicationModel { RemoteId = 7, Title = "Dune", ContentTypeValue = (int)ContentType.Audio, DownloadProgress = 100, LinkedEbookValue = ebook };
        ebook.LinkedAudiobookValue = audiobook;
        var chapters = Enumerable.Range(0, 2).Select(i => new AudioChapter { PublicationValue = audiobook, FileIndex = i, Title = $"Chapter {i + 1}",
            LocalFilePath = ChapterFile(i), TotalSeconds = 10, IsDownloaded = true }).ToList();
        IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm => realm.Write(() => chapters.ForEach(chapter => realm.Add(chapter))));
        _audiobookId = audiobook.LocalId;
        _ebookId = ebook.LocalId;
    }

    private static EpubPosition At(short chapter, int position) => new EpubPosition { chapterIndex = chapter, position = position };

    /// <summary>The audio-to-text mapping: chapter N's audio reads the book's chapter N, text offset 50 from second 6.</summary>
    private static OptimizedAudioMeta CreateMapping()
    {
        var meta = new AudioMeta(new[] { new SpineFileInfo(20, 200), new SpineFileInfo(10, 100) }, "Lector", false);
        for (short i = 0; i < 2; i++)
        {
            var mp3 = new Mp3Data(i) { Duration = TimeSpan.FromSeconds(10), Size = 160000, Title = "part " + i };
            meta.AddAudioFileSync(mp3, new[] { new MappedEpubPosition(At(i, 0), 0, 0), new MappedEpubPosition(At(i, 50), 6, 5) });
        }
        var stream = new MemoryStream();
        OptimizedAudioMeta.Store(meta, stream);
        stream.Position = 0;
        return new OptimizedAudioMeta(stream);
    }

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        Mobile.Db.Settings.Models.AccountSettings.DefaultCountry = Mobile.I18n.Country.Poland;
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        _syncRequests = new Mock<ISyncRequestController>();
        _app = new Ralmetra.App(new Head(this));
        Application.Current = _app;
        // The UI thread's realm (RealmHolder), which the app's start opens, is one of the app's database: RealmHolder
        // keeps the process's first, which an earlier test's end may have left on a deleted database (AppStartTests.Stop).
        _heldRealm = HeldRealm.GetValue(null);
        HeldRealm.SetValue(null, IoCContainer.Instance.Resolve<IRealmFactory>().GetInstance().Some());
        ConfigIniter.InitConfig(IoCContainer.Instance.Resolve<IRealmFactory>(), IoCContainer.Instance.Resolve<IPlatformInfo>());
        StoreAudiobook();
        IoCContainer.Instance.RegisterType<Page>(() => new ContentPage(), Ralmetra.Constants.Views.WelcomeView);
        _app.NavigateToInitialPage();
    }

    [TearDown]
    public void TearDown()
    {
        IoCContainer.Instance.Resolve<IRalmetraPlaybackService>().StopAndClear();
        // The sleep timer listens to the process's playback events, with this test's database.
        IoCContainer.Instance.Resolve<ISleepModeService>().Dispose();
        Application.Current = null;
        HeldRealm.SetValue(null, _heldRealm);
    }

    private async Task<IPlayerViewModel> OpenPlayer()
    {
        var player = await ShowPlayer();
        Assert.That(() => player.CurrentAudioFile, Is.Not.Null.After(2000, 50));
        return player;
    }

    /// <summary>The player shown for the audiobook, whether its list loads or not.</summary>
    private async Task<IPlayerViewModel> ShowPlayer()
    {
        var parameters = new NavigationParameters { { PlayerViewModel.AudiobookIdParameter, _audiobookId.ToString() } };
        Assert.IsTrue((await IoCContainer.Instance.Resolve<IAppNavigationService>().NavigateTo(Ralmetra.Constants.Views.PlayerView, parameters)).HasValue);
        var navigation = ((NavigationPage)_app.GetWindow(_app).Page).Navigation;
        var shown = navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.Last();
        Assert.IsInstanceOf<PlayerView>(shown);
        return (IPlayerViewModel)shown.BindingContext;
    }

    [Test]
    public async Task Audiobook_OpensInThePlayer_PlayPauseSeekAndNextChapterMoveTheDevice()
    {
        var player = await OpenPlayer();
        Assert.AreEqual("Chapter 1", player.CurrentAudioFile.Title);

        player.TogglePlayerStateCommand.Execute(null);
        Assert.That(() => player.IsPlaying, Is.True.After(2000, 50));

        player.TogglePlayerStateCommand.Execute(null);
        Assert.That(() => player.IsPlaying, Is.False.After(2000, 50));

        player.SeekStartedCommand.Execute(null);
        player.CurrentAudioFile.CurrentPosition = 6;
        player.SeekEndedCommand.Execute(null);
        player.TogglePlayerStateCommand.Execute(null);
        Assert.That(() => player.IsPlaying, Is.True.After(2000, 50));
        player.CurrentAudioFile.CurrentPosition = 0;
        // the player's poll reads the device, which plays on from second 6
        Assert.That(() => player.CurrentAudioFile.CurrentPosition, Is.InRange(6, 9).After(2000, 50));

        player.NextChapterCommand.Execute(null);
        Assert.That(() => player.CurrentAudioFile.Number, Is.EqualTo(1).After(2000, 50));
        Assert.AreEqual("Chapter 2", player.CurrentAudioFile.Title);
    }

    [Test]
    public async Task SleepTimer_RunsOut_PlaybackStops()
    {
        var player = await OpenPlayer();
        player.TogglePlayerStateCommand.Execute(null);
        Assert.That(() => player.IsPlaying, Is.True.After(2000, 50));

        SleepModeEvents.StartCountdownRequest.Publish(TimeSpan.FromSeconds(1));

        Assert.IsTrue(player.SleepModeState.IsSleepModeActive);
        Assert.That(() => player.IsPlaying, Is.False.After(3000, 50));
        Assert.IsFalse(player.SleepModeState.IsSleepModeActive);
    }

    /// <summary>
    /// The player shown asks its book's text fragment sync, as the reader does; its bookmark button
    /// bookmarks the current place through the app's text fragment service, named "file title,
    /// h:mm:ss", and pressed again there removes it, each asking the book's sync.
    /// </summary>
    [Test]
    public async Task Bookmark_ToggledAtTheCurrentPlace_IsListedWithItsTime_AndToggledAgainGoes_EachAskingTheBooksSync()
    {
        var player = await OpenPlayer();
        _syncRequests.Verify(s => s.RequestSyncPublicationTextFragments(_audiobookId, TimeSpan.FromSeconds(2)));
        player.CurrentAudioFile.CurrentPosition = 75;

        player.ToggleBookmarkCommand.Execute(null);

        var list = IoCContainer.Instance.Resolve<IAudioBookmarksViewModel>();
        list.LoadBookmarks(_audiobookId);
        var bookmark = list.Bookmarks.Single();
        Assert.AreEqual(("Chapter 1", " - 0:01:15"), (bookmark.Title, bookmark.LocationInPublication));
        player.ToggleBookmarkCommand.Execute(null);
        list.LoadBookmarks(_audiobookId);
        Assert.IsEmpty(list.Bookmarks);
        _syncRequests.Verify(s => s.RequestSyncPublicationTextFragments(_audiobookId), Times.Exactly(2));
    }

    /// <summary>
    /// Another audiobook opened after this one, its chapter list failing to load (the book service
    /// refuses): its player shows none of this one's chapter or place, and its bookmark button adds
    /// no bookmark to it.
    /// </summary>
    [Test]
    public async Task OtherAudiobook_ItsListFailsToLoad_ItsPlayerShowsNoneOfThisOnesPlace_AndItsBookmarkAddsNothing()
    {
        (await OpenPlayer()).CurrentAudioFile.CurrentPosition = 18;
        var other = new PublicationModel { RemoteId = 8, Title = "Sleep", ContentTypeValue = (int)ContentType.Audio };
        IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm => realm.Write(() => realm.Add(other)));
        _audiobookId = other.LocalId;
        IoCContainer.Instance.RegisterConstant(Mock.Of<Mobile.Sync.Publications.Audio.IAudioWebClient>(c => c.RetrieveAndStoreAudioToc(other.LocalId, It.IsAny<Option<Guid>>())
            == Observable.Throw<System.Reactive.Unit>(new System.Net.Http.HttpRequestException("Connection refused"))));

        var player = await ShowPlayer();
        player.ToggleBookmarkCommand.Execute(null);

        Assert.That(Page().GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text), Has.None.EqualTo("Chapter 1").And.None.EqualTo("00:00:18"));
        var list = IoCContainer.Instance.Resolve<IAudioBookmarksViewModel>();
        list.LoadBookmarks(other.LocalId);
        Assert.IsEmpty(list.Bookmarks);
    }

    [Test]
    public async Task SwitchToReader_LinkedEbookOnTheDevice_AsksTheViewerForTheEbook()
    {
        var player = await OpenPlayer();
        var requested = Option.None<Guid>();
        using var subscription = EventsHub.EventsStream<PlayerViewEvents.SwitchToViewerRequest>().Subscribe(r => requested = r.EbookId.Some());

        player.SwitchToReaderCommand.Execute(null);

        Assert.AreEqual(_ebookId.Some(), requested);
    }

    [Test]
    public async Task SwitchToReader_AtASecondOfTheAudio_TheEbookKeepsTheMatchingTextPosition()
    {
        var player = await OpenPlayer();
        player.SeekStartedCommand.Execute(null);
        player.CurrentAudioFile.CurrentPosition = 8;
        player.SeekEndedCommand.Execute(null);

        player.SwitchToReaderCommand.Execute(null);

        // the reader opens the ebook at its saved position: second 8 of chapter 1 is text offset 50 of chapter 1
        Assert.AreEqual(EpubPosition.encodeLastPos(0, 50).Some(), IoCContainer.Instance.Resolve<IRealmFactory>().GetById<IPublication, long>(_ebookId, ebook => ebook.LastLocalPosition));
    }

    [Test]
    public async Task Settings_PlaybackSpeedPickedInItsSubMenu_TheDevicePlaysAtIt()
    {
        await OpenPlayer();
        using var settings = (Ralmetra.Player.Settings.PlayerSettingsViewModel)IoCContainer.Instance.Resolve<Ralmetra.Player.Settings.IPlayerSettingsViewModel>();

        EventsHub.Publish(PlaybackSettingUiEvent.PlaybackSpeedTapped);
        var speeds = (Ralmetra.Player.Settings.IListSubMenuViewModel)settings.CurrentSubMenu.ValueOr(() => null);
        SubMenuEvents.ItemSelected.Publish(speeds.PossibleValues.Single(item => item.GetValue<float>().Contains(1.5f)));

        Assert.IsFalse(settings.CurrentSubMenu.HasValue);
        Assert.That(() => IoCContainer.Instance.Resolve<IAudioPlayerService>().PlaybackSpeed, Is.EqualTo(1.5f).After(2000, 50));
    }

    [Test]
    public async Task CarView_Chosen_ThePlayerShowsTheCarModeView()
    {
        var player = await OpenPlayer();
        var navigation = ((NavigationPage)_app.GetWindow(_app).Page).Navigation;
        var page = (PlayerView)(navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.Last());
        var carView = page.GetVisualTreeDescendants().OfType<Ralmetra.Player.CarMode.CarModeView>().Single();

        Assert.IsFalse(carView.IsVisible);
        player.ChangeDisplayViewTypeCommand.Execute(null);

        Assert.IsTrue(carView.IsVisible);
    }

    /// <summary>The player's page, as its view model is shown.</summary>
    private PlayerView Page()
    {
        var navigation = ((NavigationPage)_app.GetWindow(_app).Page).Navigation;
        return (PlayerView)(navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.Last());
    }

    [Test]
    public async Task PlayerPage_ReadsPauseWhilePlaying_AndItsPlaceAndTheTimeLeftAsTimes()
    {
        var player = await OpenPlayer();
        var page = Page();
        var toggle = page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Command == player.TogglePlayerStateCommand);
        Assert.AreEqual(StringResources.VoiceOverPlayerPlay, toggle.Text);

        player.TogglePlayerStateCommand.Execute(null);
        Assert.That(() => toggle.Text, Is.EqualTo(StringResources.VoiceOverPlayerPause).After(2000, 50));
        player.TogglePlayerStateCommand.Execute(null);
        Assert.That(() => player.IsPlaying, Is.False.After(2000, 50));
        player.CurrentAudioFile.CurrentPosition = 6;

        var texts = page.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).ToList();
        CollectionAssert.IsSubsetOf(new[] { "00:00:06", TimeSpan.FromSeconds(player.LeftToPlay).ToString(@"hh\:mm\:ss") }, texts);
    }

    /// <summary>
    /// The contents, shown in the player's place: the chapters; on the bookmarks tab the bookmark
    /// just added.
    /// </summary>
    [Test]
    public async Task Contents_Shown_ListTheChapters_AndOnTheirTabTheBookmarkAdded()
    {
        var player = await OpenPlayer();
        player.SeekStartedCommand.Execute(null);
        player.CurrentAudioFile.CurrentPosition = 5;
        player.SeekEndedCommand.Execute(null);
        player.ToggleBookmarkCommand.Execute(null);

        player.ShowTableOfContentCommand.Execute(null);

        var page = Page();
        var toc = page.GetVisualTreeDescendants().OfType<PlayerTocView>().Single();
        Assert.IsTrue(((View)toc.Parent).IsVisible);
        Assert.IsFalse(((View)page.GetVisualTreeDescendants().OfType<Ralmetra.Player.CarMode.CarModeView>().Single().Parent).IsVisible);
        var chapters = toc.GetVisualTreeDescendants().OfType<Ralmetra.Controls.AudioChapterListView>().Single();
        Assert.That(() => chapters.ItemsSource?.Cast<IAudioChapterModel>().Select(c => c.Title).ToList(), Is.EqualTo(new[] { "Chapter 1", "Chapter 2" }).After(2000, 50));

        var tab = toc.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == StringResources.BookmarksTab);
        tab.Command.Execute(tab.CommandParameter);

        var bookmarks = toc.GetVisualTreeDescendants().OfType<Ralmetra.Controls.AudioBookmarkListView>().Single();
        Assert.IsTrue(((View)bookmarks.Parent).IsVisible);
        Assert.IsFalse(((View)chapters.Parent).IsVisible);
        Assert.That(bookmarks.ItemsSource.Cast<IAudioBookmarkModel>().Select(b => (b.Title, b.LocationInPublication)), Does.Contain(("Chapter 1", " - 0:00:05")));
    }
}
