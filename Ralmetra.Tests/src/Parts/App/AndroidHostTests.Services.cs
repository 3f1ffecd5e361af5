using System.Net;
using System.Net.Security;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Android.Content;
using Galvorio.Agconnect.Config;
using Newtonsoft.Json;
using Optional;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle.Events;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs.Password;
using Ralmetra.Mobile.Localization;
using Ralmetra.Tests.Parts.Books;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The head's background entry points as Android drives them from outside the app: services it
/// starts, push messages it hands to the messaging service, providers it queries. A test that signs
/// the server's account in signs it out again (the logout also clears the synced books).
/// </summary>
public partial class AndroidHostTests
{
    [Test, Order(10)]
    public void SyncService_Started_BringsTheAccountsBooksIntoRealm()
    {
        var title = AddServerBook("sync.epub");
        SignIn();
        try
        {
            _host.Looper.Dispatch(() => _host.Runtime.StartService("ralmetra.services.SyncService"));

            Assert.IsTrue(WaitFor(() => Titles().Contains(title)), "the synced book is not in Realm");
        }
        finally
        {
            SignOut();
        }
    }

    /// <summary>A sync signed out ends its run (its notification goes) while the service still lives: the login's sync asked for next runs.</summary>
    [Test, Order(10)]
    public void SyncService_AskedAgainAfterASyncSignedOut_RunsTheLoginsSync()
    {
        var title = AddServerBook("later.epub");
        _host.Looper.Dispatch(() =>
        {
            _host.Runtime.StartService("ralmetra.services.SyncService");
            System.Threading.SpinWait.SpinUntil(() => !_host.Runtime.Notifications.ContainsKey(5), TimeSpan.FromSeconds(10));
            SignIn();
            _host.Runtime.StartService("ralmetra.services.SyncService");
        });
        try
        {
            Assert.IsTrue(WaitFor(() => Titles().Contains(title)), "the login's sync brought no book");
        }
        finally
        {
            SignOut();
        }
    }

    /// <summary>
    /// A quick sync (signed out) whose run ends inside the start command that asked for it (the service's
    /// task pool runs it at once here): its notification goes all the same, and the service with it.
    /// </summary>
    [Test, Order(10)]
    public void SyncService_AQuickSyncEndingInsideItsStartCommand_TakesItsNotificationAway()
    {
        bool SyncServiceRuns() => _host.Runtime.Services.Any(s => s is Ralmetra.Droid.Background.SyncService);
        Assert.IsTrue(WaitFor(() => !SyncServiceRuns()), "an earlier sync service still runs");
        var started = false;
        _host.Looper.Dispatch(() =>
        {
            ImmediateScheduleProvider.Instance.Init(true);
            try
            {
                started = _host.Runtime.StartService("ralmetra.services.SyncService");
            }
            finally
            {
                ScheduleProvider.Instance.Init(false);
            }
        });

        Assert.IsTrue(WaitFor(() => started && !_host.Runtime.Notifications.ContainsKey(5), seconds: 5), "the notification stays");
        Assert.IsTrue(WaitFor(() => !SyncServiceRuns()), "the service stays");
    }

    /// <summary>
    /// The book downloaded, a bookmark and a quote that another install of the account then makes in it
    /// come into the reader's contents when the book is opened.
    /// </summary>
    [Test, Order(11)]
    public void TheAppsDownload_RunsUnderDownloadService_AndBringsTheBookFile_WhoseReaderListsAnotherInstallsBookmarkAndQuote()
    {
        SignIn();
        try
        {
            var (remoteId, id) = SyncedServerBooks("download.epub").Single();

            Download(id);

            Assert.IsTrue(WaitFor(() => _host.Runtime.Services.Any(s => s is Ralmetra.Droid.Download.DownloadService)), "DownloadService is not started");
            Assert.IsTrue(WaitFor(() => Downloaded(id)), "the book file is not downloaded");

            BookshelfTests.AnotherInstall(_server.Port).Export(new List<AbstractSyncItem>
            {
                new BookmarkSyncItem(Guid.NewGuid().ToString()) { BookId = remoteId, BookVersion = 1, PositionInText = 10, BookmarkName = "there 2", ModificationTimestamp = 1 },
                new QuoteSyncItem(Guid.NewGuid().ToString()) { BookId = remoteId, BookVersion = 1, PositionInText = 20, Text = "a quote", ModificationTimestamp = 1 },
            });
            OpenTheReadersBookmarks(id);
            Assert.IsTrue(WaitFor(() => _host.Screen.Render().Contains("(there S.2 - ")), _host.Screen.Render());
            Do(() => Control(i => i.Text.StartsWith("(Quotes", StringComparison.Ordinal)).Tap());
            StringAssert.Contains("(a quote ", _host.Screen.Render());
        }
        finally
        {
            CloseReader();
            SignOut();
        }
    }

    /// <summary>
    /// Another install's bookmark swiped aside in the reader's contents and deleted, then another book
    /// opened at once (its open-time sync runs before the first book's removal sync): the book service
    /// stores the bookmark removed, so the other install does not list it.
    /// </summary>
    [Test, Order(11)]
    public void BookmarkDeletedInTheReadersContents_ThenAnotherBookOpened_IsStoredRemoved()
    {
        SignIn();
        try
        {
            var books = SyncedServerBooks("kept.epub", "opened.epub");
            var (remoteId, id) = books[0];
            Array.ForEach(books, book => Download(book.Id));
            Assert.IsTrue(WaitFor(() => books.All(book => Downloaded(book.Id))), "the book files are not downloaded");
            var tablet = BookshelfTests.AnotherInstall(_server.Port);
            tablet.Export(new List<AbstractSyncItem> { new BookmarkSyncItem(Guid.NewGuid().ToString()) { BookId = remoteId, BookVersion = 1, PositionInText = 10, BookmarkName = "gone 3", ModificationTimestamp = 1 } });
            OpenTheReadersBookmarks(id);
            Assert.IsTrue(WaitFor(() => _host.Screen.Render().Contains("(gone S.3 - ")), _host.Screen.Render());

            Do(() => Control(i => i.Text.StartsWith("(gone S.3 - ", StringComparison.Ordinal)).Swipe());
            Do(() => Control(i => i.Text == "(tap toc_Item_DeleteButton)").Tap());
            StringAssert.DoesNotContain("(gone S.3 - ", _host.Screen.Render());
            CloseReader();
            OpenInTheReader(books[1].Id);

            // The removal is offered the other install once; a bookmark kept live, each time it asks.
            Assert.IsTrue(WaitFor(() => BookshelfTests.OfferedBookmarks(tablet, remoteId).All(b => b.Removed)), "the book service keeps the bookmark");
        }
        finally
        {
            CloseReader();
            SignOut();
        }
    }

    /// <summary>The server's books of the files, brought to the signed-in phone by its sync (which then ends): their server and local ids.</summary>
    private (long RemoteId, Guid Id)[] SyncedServerBooks(params string[] files)
    {
        var titles = files.Select(AddServerBook).ToList();
        _host.Looper.Dispatch(() => _host.Runtime.StartService("ralmetra.services.SyncService"));
        Assert.IsTrue(WaitFor(() => titles.All(Titles().Contains)), "the synced book is not in Realm");
        // The book's download syncs its content, which the sync manager refuses while the full sync still runs.
        var syncing = true;
        using (IoCContainer.Instance.Resolve<Mobile.Sync.ISyncManager>().IsSynchronizing.Subscribe(now => syncing = now))
            Assert.IsTrue(WaitFor(() => !syncing), "the sync does not end");
        return files.Select(file => _server.Library.Books.Single(b => b.File == file).Id)
            .Select(remoteId => (remoteId, Realms().UseRepository<IPublicationRepository, Guid>(r => r.GetAllPublications().Single(p => p.RemoteId == remoteId).LocalId)))
            .ToArray();
    }

    private void Download(Guid id) =>
        _host.Looper.Dispatch(() => Realms().UseRepository<IPublicationRepository>(r =>
            r.GetPublicationById(id).MatchSome(IoCContainer.Instance.Resolve<IPublicationDownloadService>().RequestDownload)));

    private static bool Downloaded(Guid id) =>
        Realms().GetById<Ralmetra.Mobile.Db.Publications.Models.IPublication, bool>(id, p => p.IsDownloaded).ValueOr(false);

    private void OpenInTheReader(Guid id)
    {
        _host.Looper.Dispatch(() => IoCContainer.Instance.Resolve<Mobile.UI.INativeNavigationService>().NavigateToViewer(id));
        Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is Ralmetra.Viewer.ViewerView), "the reader is not shown");
    }

    /// <summary>The book opened in the reader, whose menu opens the contents on its Bookmarks tab.</summary>
    private void OpenTheReadersBookmarks(Guid id)
    {
        OpenInTheReader(id);
        Do(() => Control(i => i.Control is Microsoft.Maui.Controls.WebView).Type("middle"));
        Do(() => Control(i => i.Text == "[TableOfContentButton]").Tap());
        Do(() => Control(i => i.Text.StartsWith("(Bookmarks", StringComparison.Ordinal)).Tap());
    }

    [Test, Order(17)]
    public void ASyncRefusedForThePasswordChangedOnTheServer_AsksForTheNewOne_AndSyncsWithIt()
    {
        AddServerBook("password.epub");
        var remoteId = _server.Library.Books.Single(b => b.File == "password.epub").Id;
        SignIn(storedPassword: "old-secret");
        try
        {
            _host.Looper.Dispatch(() => _host.Runtime.StartService("ralmetra.services.SyncService"));
            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is PasswordActionDialogView), "the password dialog is not shown");

            Do(() => Control(i => i.Type != null).Type("secret"));
            Do(() => Control(i => i.Text == $"[{StringResources.Update}]").Tap());

            Assert.IsTrue(WaitFor(() => Realms().UseRepository<IPublicationRepository, bool>(r => r.GetAllPublications().Any(p => p.RemoteId == remoteId))),
                "the sync with the new password brought no book");
        }
        finally
        {
            SignOut();
        }
    }

    [Test, Order(12)]
    public void APushMessage_HandedToTheFirebaseService_ShowsItsNotification() =>
        Assert.IsTrue(PushShowsItsNotification("com.google.firebase.MESSAGING_EVENT", "New audiobook"), "the push message's notification is not shown");

    [Test, Order(16)]
    public void APushMessage_HandedToTheTorrelioService_ShowsItsNotification() =>
        Assert.IsTrue(PushShowsItsNotification("com.galvorio.push.action.MESSAGING_EVENT", "New e-book"), "the push message's notification is not shown");

    /// <summary>The push service hands the app's messaging service a message (its JSON under "json") as the intent with its action.</summary>
    private bool PushShowsItsNotification(string action, string title)
    {
        var message = new Message("Open the app", title, PushAction.MainScreen) { Version = PushProtocol.OpenInAppUrl, Filter = new Filter() };
        var intent = new Intent(action);
        intent.PutExtra("json", JsonConvert.SerializeObject(message));

        _host.Looper.Dispatch(() => _host.Runtime.DeliverToService(intent));

        return WaitFor(() => _host.Runtime.Notifications.Values.Any(n => n.Fields.TryGetValue("ContentTitle", out var shown) && (string)shown == title));
    }

    [Test, Order(13)]
    public void TheAlbumArtProvider_OpensTheCoverFileOfTheUriACarAsksFor()
    {
        var cover = Path.Combine(_folder, "cover.jpg");
        File.WriteAllBytes(cover, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        var uri = new global::Android.Net.Uri.Builder().Scheme("content").Authority("ralmetra.android.main.AlbumArtContentProvider").AppendPath(cover).Build();

        using var opened = new MemoryStream();
        using (var stream = _host.Runtime.OpenFile(uri))
            stream.CopyTo(opened);

        CollectionAssert.AreEqual(File.ReadAllBytes(cover), opened.ToArray());
    }

    [Test, Order(14)]
    public void AtProcessStart_TheTorrelioProvider_OverlaysTheConfigWithTheAppsAsset()
    {
        var context = _host.Runtime.Application;

        using var overlay = AGConnectServicesConfig.FromContext(context).Overlays.Single().Get(context);

        StringAssert.Contains(context.PackageName, new StreamReader(overlay).ReadToEnd());
    }

    [Test, Order(15)]
    public void AKindlePluggedIn_ReachesTheAppsUsbEvents_ThroughTheReceiverMainActivityRegistered()
    {
        var attached = new List<int>();
        using var subscription = EventsHub.EventsStream<UsbEvents.DeviceAttached>().Subscribe(e => attached.Add(e.VendorId));

        global::Android.Hardware.Usb.UsbDevice kindle = null;
        _host.Looper.Dispatch(() => kindle = _host.Runtime.AttachUsbDevice("/dev/bus/usb/001/002", 0x1949, 0x0004, "G000KINDLE", "Kindle", "Amazon"));
        _host.Looper.RunPending(TimeSpan.FromMilliseconds(500));
        _host.Looper.Dispatch(() => _host.Runtime.DetachUsbDevice(kindle));
        _host.Looper.RunPending(TimeSpan.FromMilliseconds(500));

        CollectionAssert.AreEqual(new[] { 0x1949 }, attached);
    }

    [Test, Order(17)]
    public void LoggingOutFromTheMenu_WaitsForTheCookiesCallback_AndReturnsToTheWelcomeScreen()
    {
        SignIn();
        try
        {
            _host.Looper.Dispatch(() => IoCContainer.Instance.Resolve<Ralmetra.MainMenu.IMainMenuViewModel>().LogoutCommand.Execute(null));

            Assert.IsTrue(WaitFor(() => !Realms().UseRepository<ISettingsRepository, bool>(r => r.AppConfig.IsUserLoggedIn)), "the user is still signed in");
            Assert.IsInstanceOf<Ralmetra.Views.WelcomeView>(_host.Screen.CurrentPage);
        }
        finally
        {
            SignOut();
        }
    }

    /// <summary>
    /// The undo snack bar of a removal (DroidDialogService's, its text view found by the app's
    /// snackbar_text id), shown over the main screen, goes after its time and confirms the removal.
    /// </summary>
    [Test, Order(18)]
    public void TheRemovalsSnackBar_OnceItGoes_ConfirmsTheRemoval()
    {
        var confirmed = false;

        _host.Looper.Dispatch(() => IoCContainer.Instance.Resolve<Ralmetra.Dialogs.ISnackBarService>()
            .ShowSnackBar(Ralmetra.Mobile.Localization.StringResources.RemovedFiles, () => { }, () => confirmed = true));

        Assert.IsTrue(WaitFor(() => confirmed), "the removal is not confirmed");
    }

    /// <summary>
    /// The price list of the signed-in user (the app is Play's): the store page shows the plan that Play
    /// offers with the book service's texts, its price among them.
    /// </summary>
    [Test, Order(26)]
    public void PriceList_OnTheStorePage_ShowsThePlansPriceAndDescription()
    {
        global::Android.BillingClient.Api.BillingClient.Offer(new global::Android.BillingClient.Api.SkuDetails("monthly", 39_990_000, "PLN", "P1M", null));
        SignIn();
        try
        {
            Do(() => IoCContainer.Instance.Resolve<Ralmetra.Store.IStoreNavigationService>().OpenPriceList("MainMenuView"));

            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is Ralmetra.Store.MainStoreView && _host.Screen.Render().Contains("Unlimited, one month")), "no plan is shown");
            StringAssert.Contains($"{39.99m} pln", _host.Screen.Render());
            StringAssert.Contains("Every book of the service", _host.Screen.Render());
        }
        finally
        {
            Do(() => _host.Runtime.Back());
            global::Android.BillingClient.Api.BillingClient.Reset();
            SignOut();
        }
    }

    private string AddServerBook(string file)
    {
        File.WriteAllBytes(Path.Combine(_folder, file), TestEpub.Create().ToArray());
        _server.Library.Scan();
        return _server.Library.Books.Single(b => b.File == file).Title;
    }

    private RemoteCertificateValidationCallback _appsCertificateCheck;

    /// <summary>
    /// The account is activated on the server and stored as the app's signed-in user, with the password
    /// given (another than the server's stands for one changed on the server since). The server's TLS
    /// certificate is among the user's trusted roots, but .NET on Linux reads that store once per
    /// process, before this process's server put it there: the app's own check is given what the
    /// store says now.
    /// </summary>
    private void SignIn(string storedPassword = "secret")
    {
        RuntimeHelpers.RunClassConstructor(typeof(SslCoreWrapper).TypeHandle);
        if (_appsCertificateCheck == null)
        {
            _appsCertificateCheck = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                _appsCertificateCheck(sender, certificate, chain, errors == SslPolicyErrors.RemoteCertificateChainErrors && UserTrusts(certificate) ? SslPolicyErrors.None : errors);
        }
        var core = new CoreWrapper("127.0.0.1", _server.Port, "/svc/sync/core.aspx");
        long deviceId = core.ActivateDevice(Encoding.UTF8.GetBytes("jan"), Encoding.UTF8.GetBytes("secret"), Encoding.UTF8.GetBytes("phone")).DeviceId;
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("jan", storedPassword, deviceId, Domain.Ralmetra, Option.None<string>()));
    }

    /// <summary>Signs out as the app's log out does: once the sync that runs has ended.</summary>
    private void SignOut()
    {
        var syncing = true;
        using (IoCContainer.Instance.Resolve<Mobile.Sync.ISyncManager>().IsSynchronizing.Subscribe(now => syncing = now))
            WaitFor(() => !syncing);
        _host.Looper.Dispatch(() => new LogoutWorkflow(IoCContainer.Instance).Logout());
        _host.Looper.RunPending(TimeSpan.FromMilliseconds(500));
        if (_appsCertificateCheck != null)
            ServicePointManager.ServerCertificateValidationCallback = _appsCertificateCheck;
        _appsCertificateCheck = null;
    }

    private static bool UserTrusts(X509Certificate certificate)
    {
        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        roots.Open(OpenFlags.ReadOnly);
        return roots.Certificates.Find(X509FindType.FindByThumbprint, certificate.GetCertHashString(), false).Count > 0;
    }

    private static IRealmFactory Realms() => IoCContainer.Instance.Resolve<IRealmFactory>();

    private static List<string> Titles() =>
        Realms().UseRepository<IPublicationRepository, List<string>>(r => r.GetAllPublications().Select(p => p.Title).ToList());

    /// <summary>Runs the main thread, in spells that end when it has been quiet that long, until the condition holds (at most 30 s).</summary>
    private bool WaitFor(Func<bool> condition, double quietSeconds = 0.5, int seconds = 30)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end)
            _host.Looper.RunPending(TimeSpan.FromSeconds(quietSeconds));
        return condition();
    }
}
