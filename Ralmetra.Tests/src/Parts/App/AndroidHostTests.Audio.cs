using Android.Content;
using Android.Media;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using AndroidHost;
using AndroidX.Core.App;
using Ralmetra.Droid.Player;
using Ralmetra.Droid.AudioBrowser;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Localization;
using Ralmetra.Player;
using Ralmetra.Tests.Parts.Books;
using Ralmetra.Views;
using Ralmetra.Viewer;
using Optional.Unsafe;
using PublicationModel = Ralmetra.Mobile.Db.Publications.Models.Publication;

namespace Ralmetra.Tests.Parts.App;

public partial class AndroidHostTests
{
    /// <summary>
    /// Android Auto binds to the app's media browser service (Ralmetra.Droid's AudioService, found by its
    /// manifest filter) as a signed-in user's car would, and opens the audiobooks tab of its root: the
    /// audiobook on the device is listed under its title.
    /// </summary>
    [Test, Order(20)]
    public void AndroidAuto_OpensTheAudiobooksTab_TheAudiobookOnTheDeviceIsListed()
    {
        InTheCar((car, audiobookId) =>
        {
            var tab = car.Open(car.Root).Single(i => i.MediaId == AudioBrowseTree.AudiobooksTabId);
            Assert.IsTrue(tab.IsBrowsable);

            var items = car.Open(tab.MediaId);

            var item = items.Single(i => i.MediaId == audiobookId.ToString());
            Assert.AreEqual("Diuna", item.Description.Title);
            Assert.IsTrue(item.IsPlayable);
        });
    }

    /// <summary>
    /// A car connects while AudioService already holds its media session (as while the player is open,
    /// or another car is in): it is let in with its root, and opens it.
    /// </summary>
    [Test, Order(20)]
    public void AndroidAuto_ConnectingWhileTheSessionIsUp_OpensItsRoot()
    {
        InTheCar((_, _) =>
        {
            var car = new Car(_host, _host.Runtime.InstallAndroidAuto());
            Assert.IsTrue(car.Connect(_host.Runtime.FindService(AndroidX.Media.MediaBrowserServiceCompat.ServiceInterface)), "the car is not let in");

            Assert.IsTrue(car.Open(car.Root).Any(i => i.MediaId == AudioBrowseTree.AudiobooksTabId), "the root is not listed");
            _host.Looper.Dispatch(car.Disconnect);
        });
    }

    /// <summary>The car's play command for the listed audiobook reaches the media session: its chapter plays on the BASS stand-in.</summary>
    [Test, Order(21)]
    public void AndroidAuto_PlaysTheAudiobookThroughTheMediaSession_ItPlays()
    {
        InTheCar((car, audiobookId) =>
        {
            car.Play(audiobookId);

            Assert.IsTrue(WhilePlayingWaitFor(Playback.IsPlaying), "the audiobook does not play");
            Assert.AreEqual("Rozdział 1", Playback.CurrentAudioFile.Map(f => f.Title).ValueOr(string.Empty));
        });
    }

    /// <summary>The headphones come out while the audiobook plays: Android's AUDIO_BECOMING_NOISY broadcast pauses it.</summary>
    [Test, Order(22)]
    public void AudioBecomingNoisy_WhilePlaying_PausesPlayback()
    {
        InTheCar((car, audiobookId) =>
        {
            car.Play(audiobookId);
            Assert.IsTrue(WhilePlayingWaitFor(Playback.IsPlaying), "the audiobook does not play");

            _host.Looper.Dispatch(() => _host.Runtime.SendBroadcast(new Intent(AudioManager.ActionAudioBecomingNoisy)));

            Assert.IsTrue(WhilePlayingWaitFor(() => !Playback.IsPlaying()), "playback goes on");
        });
    }

    /// <summary>
    /// The playback notification's pause button while the audiobook plays: its broadcast goes to the
    /// app's notification receiver, which hands the pause to AudioService: playback pauses.
    /// </summary>
    [Test, Order(23)]
    public void PlaybackNotification_PauseTapped_PausesPlayback()
    {
        InTheCar((car, audiobookId) =>
        {
            car.Play(audiobookId);
            Assert.IsTrue(WhilePlayingWaitFor(() => Playback.IsPlaying() && NotificationButton(AudioService.ActionPause) != null), "no pause button while it plays");

            _host.Looper.Dispatch(NotificationButton(AudioService.ActionPause).ActionIntent.Send);

            Assert.IsTrue(WhilePlayingWaitFor(() => !Playback.IsPlaying()), "playback goes on");
        });
    }

    /// <summary>
    /// A headset's play/pause button while the audiobook plays: its media button broadcast reaches the
    /// receiver the app declares, which hands the key to AudioService's session: playback pauses, and
    /// the next press plays it again.
    /// </summary>
    [Test, Order(25)]
    public void MediaButton_PressedWhilePlaying_PausesPlayback_AndPressedAgainPlays()
    {
        InTheCar((car, audiobookId) =>
        {
            car.Play(audiobookId);
            // The button toggles by the state the session tells.
            Assert.IsTrue(WhilePlayingWaitFor(() => Playback.IsPlaying() && car.SessionPlays), "the audiobook does not play");

            _host.Looper.Dispatch(_host.Runtime.PressMediaButton);
            Assert.IsTrue(WhilePlayingWaitFor(() => !Playback.IsPlaying() && !car.SessionPlays), "playback goes on");

            _host.Looper.Dispatch(_host.Runtime.PressMediaButton);
            Assert.IsTrue(WhilePlayingWaitFor(Playback.IsPlaying), "playback does not go on again");
        });
    }

    /// <summary>
    /// An audiobook played in the player, which is closed, and another opened from the shelf while it
    /// plays: the second plays with the audio service following it (its notification's pause button),
    /// and a media button pauses it.
    /// </summary>
    [Test, Order(25)]
    public void SecondAudiobookOpened_WhileTheFirstPlays_HasItsNotification_AndAMediaButtonPausesIt()
    {
        SignIn();
        AddAudiobook();
        var second = AddAudiobook("Solaris", 902);
        try
        {
            var bookshelf = Do(() => IoCContainer.Instance.Resolve<Ralmetra.Shelf.IBookshelfViewModel>());
            Do(bookshelf.OnBecomeActive);
            void Play(string title)
            {
                Do(() => bookshelf.PublicationTappedCommand.Execute(bookshelf.Publications.Single(p => p.Publication.Title == title)));
                Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is PlayerView && _host.Screen.Render().Contains($"[{StringResources.VoiceOverPlayerPlay}]")), $"{title} is not in the player");
                _host.Looper.Dispatch(() => Control(i => i.Text == $"[{StringResources.VoiceOverPlayerPlay}]").Tap());
            }
            Play("Diuna");
            Assert.IsTrue(WhilePlayingWaitFor(Playback.IsPlaying), "the first does not play");
            _host.Looper.Dispatch(() => Control(i => i.Text == "[Close]").Tap());
            Assert.IsTrue(WhilePlayingWaitFor(() => _host.Runtime.Activity is Ralmetra.Droid.MainActivity), "the main screen is not back");

            Play("Solaris");
            // The notification's media session tells that it plays (the button toggles by it).
            bool SessionPlays() => _host.Runtime.Notifications.Values.Select(n => n.Fields.TryGetValue("Style", out var style) ? (style as AndroidX.Media.App.NotificationCompat.MediaStyle)?.MediaSessionToken : null)
                .Any(token => token != null && new MediaControllerCompat(_host.Runtime.Application, token).PlaybackState?.State == PlaybackStateCompat.StatePlaying);
            Assert.IsTrue(WhilePlayingWaitFor(() => Playback.PlayingAudioId.Contains(second) && SessionPlays() && NotificationButton(AudioService.ActionPause) != null), "no notification while the second plays");
            _host.Looper.Dispatch(_host.Runtime.PressMediaButton);
            Assert.IsTrue(WhilePlayingWaitFor(() => !Playback.IsPlaying()), "playback goes on");
        }
        finally
        {
            StopClosePlayerAndSignOut();
        }
    }

    /// <summary>
    /// The book service's audiobook, synced to the signed-in phone with nothing of it on the device,
    /// tapped on the shelf: it opens in the player (PlayerActivity's page in front), whose play
    /// downloads the chapter through the app's audio download and plays it; the button then reads
    /// pause, and the player's close brings the main screen back.
    /// </summary>
    [Test, Order(24)]
    public void AudiobookNotOnTheDevice_TappedOnTheShelf_OpensThePlayer_WhosePlayDownloadsTheChapterAndPlaysIt()
    {
        TestAudiobook.Write(_folder, 300, "{ \"Title\": \"Nad Niemnem\", \"Chapters\": [\"Jeden\", \"Dwa\"] }", 120, 60);
        _server.Library.Scan();
        SignIn();
        try
        {
            _host.Looper.Dispatch(() => _host.Runtime.StartService("ralmetra.services.SyncService"));
            Assert.IsTrue(WaitFor(() => Titles().Contains("Nad Niemnem")), "the audiobook is not synced");
            var bookshelf = Do(() => IoCContainer.Instance.Resolve<Ralmetra.Shelf.IBookshelfViewModel>());
            Do(bookshelf.OnBecomeActive);

            Do(() => bookshelf.PublicationTappedCommand.Execute(bookshelf.Publications.Single(p => p.Publication.Title == "Nad Niemnem")));

            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is PlayerView && Playback.CurrentAudioFile.HasValue
                && _host.Screen.Render().Contains($"[{StringResources.VoiceOverPlayerPlay}]")), "the player is not shown");
            _host.Looper.Dispatch(() => Control(i => i.Text == $"[{StringResources.VoiceOverPlayerPlay}]").Tap());
            Assert.IsTrue(WhilePlayingWaitFor(() => Playback.IsPlaying() && FirstChapterIsDownloaded()), "the chapter is not downloaded and played");
            string shown = null;
            _host.Looper.Dispatch(() => shown = _host.Screen.Render());
            Assert.IsTrue(WhilePlayingWaitFor(() => shown != null));
            StringAssert.Contains($"[{StringResources.VoiceOverPlayerPause}]", shown);

            _host.Looper.Dispatch(() => Control(i => i.Text == "[Close]").Tap());
            Assert.IsTrue(WhilePlayingWaitFor(() => _host.Runtime.Activity is Ralmetra.Droid.MainActivity && _host.Screen.CurrentPage is WelcomeView or Ralmetra.Main.MainView), "the main screen is not back");
        }
        finally
        {
            _host.Looper.Dispatch(() => Playback.StopAndClear());
            SignOut();
            // The player's sleep timer (one for the app) listens to the process's events: it goes with this app, not into later fixtures.
            IoCContainer.Instance.Resolve<ISleepModeService>().Dispose();
        }
    }

    /// <summary>
    /// An audiobook of the book service standing at its second chapter opens in the player: its
    /// chapters download from that one to the last, and the download notification goes when they
    /// are in; after Remove files the player opened again in the session downloads it anew and plays.
    /// </summary>
    [Test, Order(24)]
    public void AudiobookAtItsSecondChapter_Opened_DownloadsFromThere_TheRunEnds_AndAfterRemoveFilesReopenedDownloadsAndPlays()
    {
        TestAudiobook.Write(_folder, 302, "{ \"Title\": \"Potop\" }", 30, 30, 30);
        _server.Library.Scan();
        IAudiobook Potop(IPublicationRepository r) => r.GetAllPublications().OfType<IAudiobook>().Single(a => a.Title == "Potop");
        string Downloaded() => Realms().UseRepository<IPublicationRepository, string>(r =>
            string.Concat(Potop(r).Chapters.Where(c => c.IsDownloaded).Select(c => c.FileIndex).OrderBy(i => i)));
        bool Notified() => _host.Runtime.Notifications.Values.Any(n => n.Fields.TryGetValue("ContentTitle", out var title)
            && title?.ToString() == string.Format(StringResources.DownloadingBookTitle, "Potop"));
        SignIn();
        try
        {
            _host.Looper.Dispatch(() => _host.Runtime.StartService("ralmetra.services.SyncService"));
            Assert.IsTrue(WaitFor(() => Titles().Contains("Potop"), seconds: 60), "the audiobook is not synced");
            var id = Realms().UseRepository<IPublicationRepository, Guid>(r => Potop(r).LocalId);
            Do(() => Realms().UseRepository<IPublicationRepository>(r => Potop(r).SaveLocalPosition(Core.Epub.EpubPosition.encodeLastPos(1, 0))));
            var bookshelf = Do(() => IoCContainer.Instance.Resolve<Ralmetra.Shelf.IBookshelfViewModel>());
            Do(bookshelf.OnBecomeActive);
            void Open()
            {
                Do(() => bookshelf.PublicationTappedCommand.Execute(bookshelf.Publications.Single(p => p.Publication.LocalId == id)));
                Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is PlayerView && Playback.CurrentAudioFile.HasValue
                    && _host.Screen.Render().Contains($"[{StringResources.VoiceOverPlayerPlay}]"), seconds: 60), "the player is not shown");
            }

            Open();
            Assert.IsTrue(WaitFor(() => Downloaded() == "12" && !Notified(), seconds: 60), $"downloaded: {Downloaded()}, notified: {Notified()}");
            Do(() => Control(i => i.Text == "[Close]").Tap());
            Assert.IsTrue(WaitFor(() => _host.Runtime.Activity is Ralmetra.Droid.MainActivity, seconds: 60), "the main screen is not back");
            Do(() => IoCContainer.Instance.Resolve<Mobile.Domain.Publications.IRemoveFileWorkflow>().RemovePublicationContent(id));
            Assert.AreEqual("", Downloaded());

            Open();
            _host.Looper.Dispatch(() => Control(i => i.Text == $"[{StringResources.VoiceOverPlayerPlay}]").Tap());
            Assert.IsTrue(WaitFor(() => Playback.IsPlaying() && Downloaded() == "12", quietSeconds: 0.05, seconds: 60), $"plays: {Playback.IsPlaying()}, downloaded: {Downloaded()}");
        }
        finally
        {
            StopClosePlayerAndSignOut();
        }
    }

    /// <summary>
    /// An audiobook's bookmark that another install of the account made shows in the player's
    /// bookmarks once the player opens it; one made with the player's bookmark button reaches the
    /// other install named "title, h:mm:ss"; the other one swiped aside in the bookmarks (the list read
    /// again since it was first shown) and deleted leaves the list at once, and after its sync is
    /// gone on the other install and stays out of the list; the button on its place again removes its
    /// bookmark there.
    /// </summary>
    [Test, Order(24)]
    public void PlayersBookmarks_ListAnotherInstallsBookmark_AndItsButtonsBookmarkReachesThatInstall_UntilTheButtonRemovesIt_AndOneDeletedInTheListLeavesItAndThatInstall()
    {
        TestAudiobook.Write(_folder, 304, "{ \"Title\": \"Chłopi\", \"Chapters\": [\"Jesień\"] }", 60);
        _server.Library.Scan();
        SignIn();
        var other = BookshelfTests.AnotherInstall(_server.Port);
        string[] OtherInstallsBookmarks() => BookshelfTests.OfferedBookmarks(other, 304).Where(b => !b.Removed).Select(b => b.BookmarkName).ToArray();
        try
        {
            _host.Looper.Dispatch(() => _host.Runtime.StartService("ralmetra.services.SyncService"));
            Assert.IsTrue(WaitFor(() => Titles().Contains("Chłopi")), "the audiobook is not synced");
            other.Export(new List<AbstractSyncItem> { new BookmarkSyncItem(Guid.NewGuid().ToString())
                { BookId = 304, BookVersion = 1, PositionInText = Core.Epub.EpubPosition.encodeLastPos(0, 7), BookmarkName = "Jesień, 0:00:07", ModificationTimestamp = 1 } });
            var bookshelf = Do(() => IoCContainer.Instance.Resolve<Ralmetra.Shelf.IBookshelfViewModel>());
            Do(bookshelf.OnBecomeActive);
            Do(() => bookshelf.PublicationTappedCommand.Execute(bookshelf.Publications.Single(p => p.Publication.Title == "Chłopi")));
            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is PlayerView && Playback.CurrentAudioFile.HasValue), "the player is not shown");

            Do(() => Control(i => i.Text == "[Contents]").Tap());
            Do(() => Control(i => i.Text == "[Bookmarks tab]").Tap());
            Assert.IsTrue(WaitFor(() => _host.Screen.Render().Contains("(Jesień - 0:00:07 ")), _host.Screen.Render());
            Do(() => Control(i => i.Text == "[Voice over player back]").Tap());
            Do(() => Control(i => i.Text == "[Bookmark]").Tap());
            Assert.IsTrue(WaitFor(() => OtherInstallsBookmarks().Contains("Jesień, 0:00:00")), string.Join(" | ", OtherInstallsBookmarks()));
            Do(() => Control(i => i.Text == "[Contents]").Tap());
            Do(() => Control(i => i.Text == "[Bookmarks tab]").Tap());
            Do(() => Control(i => i.Text.StartsWith("(Jesień - 0:00:07 ", StringComparison.Ordinal)).Swipe());
            Do(() => Control(i => i.Text == "(tap toc_Item_DeleteButton)").Tap());
            StringAssert.DoesNotContain("(Jesień - 0:00:07 ", _host.Screen.Render(), "the deleted row stays");
            Assert.IsTrue(WaitFor(() => OtherInstallsBookmarks().SequenceEqual(new[] { "Jesień, 0:00:00" })), string.Join(" | ", OtherInstallsBookmarks()));
            StringAssert.DoesNotContain("(Jesień - 0:00:07 ", _host.Screen.Render(), "the deleted row is back after the sync");
            Do(() => Control(i => i.Text == "[Voice over player back]").Tap());
            Do(() => Control(i => i.Text == "[Bookmark]").Tap());
            Assert.IsTrue(WaitFor(() => !OtherInstallsBookmarks().Contains("Jesień, 0:00:00")), "the other install keeps the bookmark");
        }
        finally
        {
            StopClosePlayerAndSignOut();
        }
    }

    /// <summary>
    /// The player's Settings shows its panel, a native fragment over the player: the speed row opens
    /// the list of speeds, whose 1,5x the device then plays at; back closes the panel, not the player.
    /// </summary>
    [Test, Order(25)]
    public void PlayerSettingsPanel_SpeedPickedInItsList_TheDevicePlaysAtIt_AndBackClosesOnlyThePanel()
    {
        SignIn();
        AddAudiobook();
        try
        {
            var bookshelf = Do(() => IoCContainer.Instance.Resolve<Ralmetra.Shelf.IBookshelfViewModel>());
            Do(bookshelf.OnBecomeActive);
            Do(() => bookshelf.PublicationTappedCommand.Execute(bookshelf.Publications.Single(p => p.Publication.Title == "Diuna")));
            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is PlayerView), "the player is not shown");

            Do(() => Control(i => i.Text == "[Settings]").Tap());
            Do(() => Control(i => i.Text == "(tap rlPlaybackSpeedChanger)").Tap());
            Do(() => Control(i => i.Text == "(1,5x)").Tap());

            var device = IoCContainer.Instance.Resolve<Core.AudioPlayer.Services.Player.IAudioPlayerService>();
            Assert.IsTrue(WaitFor(() => device.PlaybackSpeed == 1.5f), _host.Screen.Render());
            Do(() => _host.Runtime.Back());
            Assert.IsNull(_host.FrontNativeFragment(), _host.Screen.Render());
            Assert.IsInstanceOf<PlayerActivity>(_host.Runtime.Activity);
        }
        finally
        {
            _host.Looper.Dispatch(() => Control(i => i.Text == "[Close]").Tap());
            _host.Looper.Dispatch(() => Playback.StopAndClear());
            WaitFor(() => _host.Runtime.Activity is Ralmetra.Droid.MainActivity);
            SignOut();
            IoCContainer.Instance.Resolve<ISleepModeService>().Dispose();
        }
    }

    /// <summary>
    /// A synchrobook of the book service synced to the phone, its e-book opened from the shelf in the
    /// reader at its third chapter's text: the reader's switch to the audio opens the player on the
    /// synchrobook's audiobook, which plays from the place that its mapping gives for the place read,
    /// and the player's switch to the reader brings the e-book back at that place.
    /// </summary>
    [Test, Order(25)]
    public void SynchrobooksReader_SwitchedToTheAudio_PlaysItsAudiobookFromThePlaceRead_AndThePlayerSwitchesBackToTheReaderThere()
    {
        AddServerBook("synchrobook.epub");
        TestAudiobook.Write(_folder, 400, "{ \"Ebook\": \"synchrobook.epub\" }", 120);
        _server.Library.Scan();
        var ebookId = _server.Library.Books.Single(b => b.File == "synchrobook.epub").Id;
        T Stored<T>(long remoteId, Func<IPublication, T> read) => Realms().UseRepository<IPublicationRepository, T>(r => r.GetPublicationByRemoteId(remoteId).Map(read).ValueOrDefault());
        SignIn();
        try
        {
            _host.Looper.Dispatch(() => _host.Runtime.StartService("ralmetra.services.SyncService"));
            Assert.IsTrue(WaitFor(() => Stored(400, _ => true)), "the synchrobook is not synced");
            var bookshelf = Do(() => IoCContainer.Instance.Resolve<Ralmetra.Shelf.IBookshelfViewModel>());
            Do(bookshelf.OnBecomeActive);
            void TapTheEbook() => Do(() => bookshelf.PublicationTappedCommand.Execute(bookshelf.Publications.Single(p => p.Publication.RemoteId == ebookId)));
            TapTheEbook();
            Assert.IsTrue(WaitFor(() => Stored(ebookId, p => p.IsDownloaded)), "the e-book is not downloaded");
            Stored(ebookId, p => { p.SaveLocalPosition(Core.Epub.EpubPosition.encodeLastPos(2, 132)); return true; });
            TapTheEbook();
            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is ViewerView), "the reader is not shown");

            Do(() => Control(i => i.Control is Microsoft.Maui.Controls.WebView).Type("middle"));
            Assert.IsTrue(WaitFor(() => _host.Screen.Render().Contains("[SwitchToAudioButton]")), "the reader's menu has no switch to the audio");
            Do(() => Control(i => i.Text == "[SwitchToAudioButton]").Tap());

            // Its chapter, not on the device, downloads first: the play then plays it from there.
            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is PlayerView && Playback.IsAudioReadyToPlay() && Playback.CurrentDocumentPosition.Exists(p => p.chapterIndex == 2)
                && _host.Screen.Render().Contains($"[{StringResources.VoiceOverPlayerPlay}]")), "the player does not stand at the place read");
            _host.Looper.Dispatch(() => Control(i => i.Text == $"[{StringResources.VoiceOverPlayerPlay}]").Tap());
            var audiobookId = Stored(400, a => a.LocalId);
            Assert.IsTrue(WhilePlayingWaitFor(() => Playback.IsPlaying() && Playback.PlayingAudioId.Contains(audiobookId) && Playback.CurrentDocumentPosition.Exists(p => p.chapterIndex == 2)), "the synchrobook's audiobook does not play from the place read");
            _host.Looper.Dispatch(() => Control(i => i.Text == "[Reader]").Tap());
            Assert.IsTrue(WhilePlayingWaitFor(() => _host.Screen.CurrentPage is ViewerView), "the reader is not back");
            var place = Core.Epub.EpubPosition.decodePosition(Stored(ebookId, p => p.OpenPosition.ValueOr(0)));
            Assert.AreEqual(2, place.chapterIndex);
            Assert.That(place.position, Is.InRange(124, 140), "the place read is lost");
        }
        finally
        {
            _host.Looper.Dispatch(() => Playback.StopAndClear());
            CloseReader();
            SignOut();
            IoCContainer.Instance.Resolve<ISleepModeService>().Dispose();
        }
    }

    private static bool FirstChapterIsDownloaded() =>
        Realms().UseRepository<IPublicationRepository, bool>(r => r.GetAllPublications().OfType<Mobile.Db.Publications.Models.IAudiobook>()
            .Single(a => a.Title == "Nad Niemnem").Chapters.Single(c => c.FileIndex == 0).IsDownloaded);

    /// <summary>The button of the notifications shown now whose intent carries the action.</summary>
    private NotificationCompat.Action NotificationButton(string action) =>
        _host.Runtime.Notifications.Values
            .SelectMany(n => n.Fields.TryGetValue("Actions", out var buttons) ? (IEnumerable<NotificationCompat.Action>)buttons : Array.Empty<NotificationCompat.Action>())
            .FirstOrDefault(button => button.ActionIntent?.Intent?.Action == action);

    /// <summary>Playback stops, the player closes and the user signs out; the player's sleep timer goes with this app.</summary>
    private void StopClosePlayerAndSignOut()
    {
        _host.Looper.Dispatch(() => Playback.StopAndClear());
        _host.Looper.Dispatch(() => Control(i => i.Text == "[Close]").Tap());
        WaitFor(() => _host.Runtime.Activity is Ralmetra.Droid.MainActivity);
        SignOut();
        IoCContainer.Instance.Resolve<ISleepModeService>().Dispose();
    }

    private static IRalmetraPlaybackService Playback => IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();

    /// <summary>
    /// A row of the player's chapter list on the Android head: its download button is handed the
    /// row's chapter, so it shows that chapter's state (and passes that chapter on a tap).
    /// </summary>
    [Test, Order(40)]
    public void AudioChapterRow_ItsDownloadButtonHoldsTheRowsChapter()
    {
        var chapter = Mock.Of<Ralmetra.Player.Toc.IAudioChapterModel>(c => c.AudioChapter == Mock.Of<IAudioChapter>(a => a.Title == "Jeden") && c.FileInfo == "1 MB");
        var adapter = Do(() => new Ralmetra.Droid.MauiHandlers.Player.AudioChapterListViewAdapter(new Ralmetra.Controls.AudioChapterListView(),
            new System.Collections.ObjectModel.ObservableCollection<Ralmetra.Player.Toc.IAudioChapterModel> { chapter }));
        var row = Do(() => (Ralmetra.Droid.MauiHandlers.Player.AudioChapterListViewHolder)adapter.OnCreateViewHolder(new global::Android.Widget.FrameLayout(_host.Runtime.Activity), 0));
        Do(() => adapter.OnBindViewHolder(row, 0));

        Assert.AreSame(chapter, row.DownloadStateButton.DownloadableModel.ValueOrDefault());
    }

    /// <summary>
    /// The stand-in's user signed in on the phone, an audiobook downloaded to it (one 2-minute
    /// chapter) and Android Auto connected to the app's media browser service; afterwards playback
    /// stops, the car disconnects and the user signs out (the audiobook goes with the sign-out).
    /// </summary>
    private void InTheCar(Action<Car, Guid> drive)
    {
        SignIn();
        var audiobookId = AddAudiobook();
        var car = new Car(_host, _host.Runtime.InstallAndroidAuto());
        try
        {
            Assert.IsTrue(car.Connect(_host.Runtime.FindService(AndroidX.Media.MediaBrowserServiceCompat.ServiceInterface)), "the car is not let in");
            drive(car, audiobookId);
        }
        finally
        {
            _host.Looper.Dispatch(() => Playback.StopAndClear());
            _host.Looper.RunPending(TimeSpan.FromMilliseconds(500));
            _host.Looper.Dispatch(car.Disconnect);
            SignOut();
        }
    }

    /// <summary>
    /// Runs the main thread until the condition holds (at most 10 s), looking between short quiet
    /// spells: while the audiobook plays, the player posts work to the main thread every few tenths
    /// of a second, so the main thread is never quiet for long.
    /// </summary>
    private bool WhilePlayingWaitFor(Func<bool> condition) => WaitFor(condition, quietSeconds: 0.05, seconds: 10);

    private Guid AddAudiobook(string title = "Diuna", long remoteId = 901)
    {
        var path = Path.Combine(_folder, "audio", "chapter0.mp3");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // A 2-minute "MP3" (longer than any wait here): one MPEG-1 layer III frame header (32 kbit/s) and silence.
        var data = new byte[480000];
        new byte[] { 0xFF, 0xFB, 0x10, 0x44 }.CopyTo(data, 0);
        File.WriteAllBytes(path, data);
        var audiobook = new PublicationModel { RemoteId = remoteId, Version = 1, Title = title, Author = "Frank Herbert",
            ContentTypeValue = (int)ContentType.Audio, DownloadProgress = 100, FirstDownloadDate = DateTimeOffset.Now };
        var chapter = new AudioChapter { PublicationValue = audiobook, FileIndex = 0, Title = "Rozdział 1", LocalFilePath = path,
            TotalSeconds = 120, Size = data.Length, IsDownloaded = true };
        IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm => realm.Write(() => { realm.Add(audiobook); realm.Add(chapter); }));
        return audiobook.LocalId;
    }

    /// <summary>Android Auto's side: its media browser on the app's service and a controller on the session the service gives it.</summary>
    private sealed class Car : MediaBrowserCompat.ConnectionCallback
    {
        private readonly Host _host;
        private readonly Context _context;
        private readonly Dictionary<string, IList<MediaBrowserCompat.MediaItem>> _children = new();
        private MediaBrowserCompat _browser;
        private bool _connected;

        public Car(Host host, Context context)
        {
            _host = host;
            _context = context;
        }

        /// <summary>The root the car knows when it is let in (its screen opens it then).</summary>
        public override void OnConnected()
        {
            _connected = true;
            Root = _browser.Root;
        }

        public string Root { get; private set; }

        public bool Connect(ComponentName service)
        {
            _browser = new MediaBrowserCompat(_context, service, this, null);
            _host.Looper.Dispatch(_browser.Connect);
            for (var i = 0; i < 100 && !_connected; i++)
                _host.Looper.RunPending(TimeSpan.FromMilliseconds(100));
            return _connected;
        }

        /// <summary>What the browser shows under the id (subscribed to as the car's screen does).</summary>
        public IList<MediaBrowserCompat.MediaItem> Open(string parentId)
        {
            _host.Looper.Dispatch(() => _browser.Subscribe(parentId, new Children(this)));
            _host.Looper.RunPending(TimeSpan.FromMilliseconds(300));
            return _children.TryGetValue(parentId, out var items) ? items : new List<MediaBrowserCompat.MediaItem>();
        }

        public void Play(Guid mediaId) =>
            _host.Looper.Dispatch(() => new MediaControllerCompat(_context, _browser.SessionToken).GetTransportControls().PlayFromMediaId(mediaId.ToString(), null));

        public void Disconnect() => _browser?.Disconnect();

        public bool SessionPlays => new MediaControllerCompat(_context, _browser.SessionToken).PlaybackState?.State == PlaybackStateCompat.StatePlaying;

        private sealed class Children : MediaBrowserCompat.SubscriptionCallback
        {
            private readonly Car _car;

            public Children(Car car) => _car = car;

            public override void OnChildrenLoaded(string parentId, IList<MediaBrowserCompat.MediaItem> children) => _car._children[parentId] = children;
        }
    }
}
