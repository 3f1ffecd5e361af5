using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using Daltevan.DownloadManager;
using Optional;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Kindle.Sync.Download.Publication;
using Ralmetra.Kindle.Sync.Publications;
using Ralmetra.Kindle.Sync.Shelves;
using Ralmetra.Kindle.Sync.Stats;
using Ralmetra.Tests.Parts.Mobi;
using StubServer;

namespace Ralmetra.Tests.Parts.KindleMobile;

[TestFixture]
public class KindlePublicationDownloadServiceTests
{
    private const long BookId = 12345;

    private KindleTestApp _app;
    private BookServer _server;
    private byte[] _book;

    [SetUp]
    public void SetUp()
    {
        _app = new KindleTestApp();
        var books = Directory.CreateDirectory(Path.Combine(_app.Folder, "server")).FullName;
        File.WriteAllText(Path.Combine(books, ServerState.FileName), "{\"NextBookId\":12345}");
        _book = MobiBooks.RalmetraBook();
        File.WriteAllBytes(Path.Combine(books, "lalka.mobi"), _book);
        _server = new BookServer(LocalHttpServer.FreePort(), books, "jan", "secret");
        _server.Start();

        var c = _app.Container;
        c.RegisterType(() => Mock.Of<ILogService>());
        c.RegisterType<IKindleCoreConnection>(() => new ServerConnection(_server.Port));
        c.RegisterType<IKindleConnectionFactory>(() => new KindleConnectionFactory(c));
        c.RegisterType<IKindleConnectionLoginHandler>(() => new KindleConnectionLoginHandler(c));
        c.RegisterType(() => Mock.Of<IAppConfigProvider>(p => p.UserName == "jan".Some() && p.Password == "secret".Some()));
        c.RegisterType(() => Mock.Of<IKindlePlatformInfo>(p => p.AppVersion == "1.0"));
        c.RegisterType<IKindleUnlimitedManager>(() => new KindleUnlimitedManager(c));
        c.RegisterType(() => Mock.Of<IKindleDevice>());
        c.RegisterType<IKindleReadingStatsService>(() => new KindleReadingStatsService(c));
        c.RegisterType(() => Mock.Of<IKindleCoverDownloadService>());
        c.RegisterType(() => Mock.Of<IKindleTrashSyncService>());
        c.RegisterType(() => Mock.Of<IKindlePublicationStatusService>());
        c.RegisterType<IKindlePublicationSyncService, KindlePublicationSyncService>();
        c.RegisterType<IKindleSyncManager>(() => new KindleSyncManager(c));
        c.RegisterType(() => Mock.Of<IKindleHttpHandlerFactory>(f => f.CreateKindleRemoteStreamHandler() == new HttpClientHandler()));
        c.RegisterType<IDownloadStreamReceiver<KindlePublicationDownloadItem>>(() => new KindlePublicationStreamReceiver());
        c.RegisterType<IKindlePublicationDownloadManager>(() => new KindlePublicationDownloadManager(c));

        // The Kindle activated on the server as the app does it, its device id kept.
        var device = new ServerConnection(_server.Port).ActivateDevice(Encoding.UTF8.GetBytes("jan"), Encoding.UTF8.GetBytes("secret"),
            Encoding.UTF8.GetBytes($"Kindle||Kindle||{KindleTestApp.SerialNumber}||Kindle"));
        _app.RealmFactory.UseRepository<IKindleSettingsRepository>(s => s.KindleConfig.SaveKindleConfig(device.DeviceId, KindleTestApp.SerialNumber, "serial.dat"));
        _app.AddBook(BookId, downloaded: false);
    }

    [TearDown]
    public void TearDown()
    {
        _server.Dispose();
        _app.Dispose();
    }

    [Test]
    public void RequestDownload_GetsTheBookForThisKindleFromTheServerAndMarksItDownloaded()
    {
        using var service = new KindlePublicationDownloadService(_app.Container);
        var done = service.DownloadQueueEmptyStream.FirstAsync().Timeout(TimeSpan.FromSeconds(20)).ToTask();

        Assert.That(service.RequestDownload(BookId), Is.True);
        done.Wait();

        Assert.That(File.ReadAllBytes(_app.BookPath(BookId)), Is.EqualTo(_book));
        Assert.That(_app.Read(realm => realm.All<KindlePublication>().Single().IsDownloaded), Is.True);
    }

    [Test]
    public void KindleSync_PagesThroughTheServersBooks_AndShelvesANewOneAsNew()
    {
        File.WriteAllBytes(Path.Combine(_app.Folder, "server", "quo-vadis.mobi"), MobiBooks.RalmetraBook());
        _server.Library.Scan();
        var synced = new KindleSyncManager(_app.Container).Synchronize(KindleSyncRequest.SyncAll()).ToTask();

        Assert.That(synced.Wait(TimeSpan.FromSeconds(20)), Is.True, "the sync never ended");
        Assert.That(synced.Result.HasValue, Is.True);
        Assert.That(_app.Read(realm => realm.All<KindlePublication>().ToList().Where(p => p.RemoteId != BookId).Select(p => p.DeviceStatus).ToList()),
            Is.EqualTo(new[] { Ralmetra.Kindle.Common.Data.KindleDevicePublicationStatus.New }));
    }

    [Test]
    public void BookSync_AskedWhileAFullSyncRuns_IsRefusedAtOnce()
    {
        var started = new System.Threading.ManualResetEventSlim();
        var release = new System.Threading.ManualResetEventSlim();
        var publications = new Mock<IKindlePublicationSyncService>();
        publications.Setup(s => s.SynchronizePublications(It.IsAny<Ralmetra.Core.Comm.Client.ICoreConnection>())).Returns(() =>
        {
            started.Set();
            release.Wait(20000);
            return Enumerable.Empty<Ralmetra.Core.Comm.Packets.Requests.PublicationId>();
        });
        _app.Container.RegisterType(() => publications.Object);
        var manager = new KindleSyncManager(_app.Container);
        var full = Task.Run(() => manager.Synchronize(KindleSyncRequest.SyncAll()).Wait());
        started.Wait(20000);

        var book = Task.Run(() => manager.SyncPublicationContent(Guid.NewGuid(), Guid.NewGuid()).Wait());
        bool answered = book.Wait(TimeSpan.FromSeconds(5));
        release.Set();
        full.Wait();

        Assert.That(answered, Is.True, "the book sync waited for the full sync");
        Assert.That(book.Result.HasValue, Is.False);
    }

    /// <summary>
    /// The app's core connection to the book service on this machine.
    /// </summary>
    private sealed class ServerConnection : CoreWrapper, IKindleCoreConnection
    {
        public ServerConnection(int port) : base("127.0.0.1", port, "/svc/sync/core.aspx")
        {
        }
    }
}
