using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Daltevan.DownloadManager;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Sync.Download;
using Ralmetra.Kindle.Sync.Download.Publication;
using Ralmetra.Tests.Parts.Mobi;

namespace Ralmetra.Tests.Parts.KindleMobile;

[TestFixture]
public class KindlePublicationDownloadManagerTests
{
    private const long BookId = 12345;

    private KindleTestApp _app;
    private byte[] _book;

    [SetUp]
    public void SetUp()
    {
        _app = new KindleTestApp();
        _book = MobiBooks.RalmetraBook();
        var server = new Mock<IKindleHttpHandlerFactory>();
        server.Setup(s => s.CreateKindleRemoteStreamHandler()).Returns(() => new BookServer(_book));
        _app.Container.RegisterType(() => server.Object);
        _app.Container.RegisterType<IDownloadStreamReceiver<KindlePublicationDownloadItem>>(() => new KindlePublicationStreamReceiver());
        _app.AddBook(BookId, downloaded: false);
    }

    [TearDown]
    public void TearDown() => _app.Dispose();

    [Test]
    public void Download_WritesBookForTheKindleAndStoresItsTextLengths()
    {
        var manager = new KindlePublicationDownloadManager(_app.Container);
        var finished = manager.DownloadEventsStream
            .FirstAsync(e => e.EventType is KindleDownloadManagerEventType.DownloadFinished or KindleDownloadManagerEventType.DownloadError)
            .Timeout(TimeSpan.FromSeconds(20))
            .ToTask();

        manager.Enqueue(Item());
        manager.Start();

        Assert.That(finished.Result.EventType, Is.EqualTo(KindleDownloadManagerEventType.DownloadFinished));
        Assert.That(File.ReadAllBytes(_app.BookPath(BookId)), Is.EqualTo(_book));
        Assert.That(_app.Read(realm => realm.All<KindlePublication>().Single().Mobi6TextLengthValue), Is.EqualTo(1000));
        manager.Stop();
    }

    private KindlePublicationDownloadItem Item() =>
        _app.Read(realm =>
        {
            var publication = realm.All<KindlePublication>().Single();
            return new KindlePublicationDownloadItem(publication, KindleDeviceSerialNumber.Create(KindleTestApp.SerialNumber),
                _app.BookPath(BookId), new UrlContentRef { Url = "http://127.0.0.1/kindle/12345", DownloadSize = _book.Length });
        });

    /// <summary>
    /// The book service's answer to the download: the whole file.
    /// </summary>
    private sealed class BookServer : HttpMessageHandler
    {
        private readonly byte[] _file;

        public BookServer(byte[] file) => _file = file;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(_file) });
    }
}
