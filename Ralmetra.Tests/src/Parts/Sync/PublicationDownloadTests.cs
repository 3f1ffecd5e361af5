using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication;
using Daltevan.DownloadManager;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// A publication's file fetched by PublicationDownloadManager from the address the book service
    /// stand-in links it under.
    /// </summary>
    [TestFixture]
    public class PublicationDownloadTests
    {
        private ServerAccount _account;

        [SetUp]
        public void SetUp() => _account = new ServerAccount("publication-download");

        [TearDown]
        public void TearDown() => _account.Dispose();

        [Test]
        public async Task LinkedFile_IsWrittenAndFinishes()
        {
            var book = _account.Server.Library.Books.Single();
            var publication = new Publication { RemoteId = book.Id, Version = book.Version, Title = book.Title, ContentTypeValue = (int)ContentType.Ebook };
            _account.RealmFactory.WithRealm(realm => realm.Write(() => realm.Add(publication)));
            var container = _account.Container;
            container.RegisterConstant<IExtendedStorageManager>(new ExtendedStorageManager());
            container.RegisterConstant(new Mock<IRemoveFileWorkflow>().Object);
            container.RegisterConstant<IEbookIoService>(new EbookIoService());
            container.RegisterConstant<IDownloadStreamReceiver<PublicationDownloadItem>>(new PublicationStreamReceiver(new ExtendedStorageManager()));
            var manager = new PublicationDownloadManager(container);
            var done = manager.DownloadEventsStream
                .FirstAsync(e => e.EventType is DownloadManagerEventType.DownloadFinished or DownloadManagerEventType.DownloadError).ToTask();
            var path = Path.Combine(_account.Root, "docs", "book", "book.epub");
            var link = new UrlContentRef { Url = $"{_account.BaseUrl}/kindle/content/{book.Id}", DownloadSize = book.Length, FileMeta = new FileMetadata("book.epub", (int)book.Length) };

            manager.Enqueue(new PublicationDownloadItem(publication, path, link));
            manager.Start();

            Assert.That(await Task.WhenAny(done, Task.Delay(20_000)), Is.SameAs(done));
            Assert.That(done.Result.EventType, Is.EqualTo(DownloadManagerEventType.DownloadFinished));
            Assert.That(File.ReadAllBytes(path), Is.EqualTo(File.ReadAllBytes(_account.Server.Library.PathOf(book))));
        }
    }
}
