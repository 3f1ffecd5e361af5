using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Optional;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Extensions;
using Daltevan.DownloadManager;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// An e-book requested from PublicationDownloadService: its file is fetched from the link the book
    /// service stand-in gives and the book is marked downloaded.
    /// </summary>
    [TestFixture]
    public class PublicationDownloadServiceTests
    {
        private ServerAccount _account;

        [SetUp]
        public void SetUp() => _account = new ServerAccount("publication-download-service");

        [TearDown]
        public void TearDown() => _account.Dispose();

        [Test]
        public async Task RequestedEbook_IsDownloadedAndMarkedDownloaded()
        {
            var book = _account.Server.Library.Books.Single();
            var publication = new Publication { RemoteId = book.Id, Version = book.Version, Title = book.Title, FileName = "book", ContentTypeValue = (int)ContentType.Ebook };
            _account.RealmFactory.WithRealm(realm => realm.Write(() =>
            {
                realm.Add(publication);
                ((IEbook)publication).StoreContent(new FileMetadata(book.File, (int)book.Length), 0);
            }));
            var container = _account.Container;
            container.RegisterConstant<IExtendedStorageManager>(new ExtendedStorageManager());
            container.RegisterConstant(new Mock<IRemoveFileWorkflow>().Object);
            container.RegisterConstant<IEbookIoService>(new EbookIoService());
            container.RegisterConstant<IDownloadStreamReceiver<PublicationDownloadItem>>(new PublicationStreamReceiver(new ExtendedStorageManager()));
            container.RegisterConstant<IPublicationDownloadManager>(new PublicationDownloadManager(container));
            var sync = new Mock<ISyncManager>();
            sync.Setup(s => s.SyncPublicationContent(publication.LocalId, It.IsAny<Guid>()))
                .Returns(Observable.Return(Option.Some<Guid, SynchronizationError>(publication.LocalId)));
            container.RegisterConstant(sync.Object);
            SyncServices.ServeContentMeta(Mock.Get(container.Resolve<IConnectionFactory>()), _account.Container, _account.Server.Port);
            var service = new PublicationDownloadService(container);
            var done = service.DownloadEventStream.FirstAsync(e => e.State is DownloadState.Finished or DownloadState.DownloadError).ToTask();

            service.RequestDownload(publication);

            Assert.That(await Task.WhenAny(done, Task.Delay(20_000)), Is.SameAs(done));
            Assert.That(done.Result.State, Is.EqualTo(DownloadState.Finished));
            Assert.That(_account.RealmFactory.GetById<IPublication, bool>(publication.LocalId, p => p.IsDownloaded), Is.EqualTo(Option.Some(true)));
        }
    }
}
