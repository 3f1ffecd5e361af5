using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Optional;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Download.Publication;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.License;
using Ralmetra.Kindle.Sync.Shelves;
using Ralmetra.Kindle.Sync.Transfer;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Tests.Parts.KindleMobile;

[TestFixture]
public class KindleTransferManagerTests
{
    private const long BookId = 4711;

    private KindleTestApp _app;
    private byte[] _book;

    [SetUp]
    public void SetUp()
    {
        _app = new KindleTestApp();
        var container = _app.Container;
        container.RegisterType<IKindleDevice>(() => new FolderKindle());
        container.RegisterType<IKindlePublicationDownloadService>(() => Mock.Of<IKindlePublicationDownloadService>());
        container.RegisterType<IKindlePublicationStatusService>(() => new KindlePublicationStatusService(container));
        container.RegisterType<IKindleDeviceLicenseManager>(() => new KindleDeviceLicenseManager(container));
        container.RegisterType<IKindlePublicationTransferService>(() => new KindlePublicationTransferService(container));

        // A book downloaded for this Kindle: its record and its file.
        _book = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        Directory.CreateDirectory(Path.GetDirectoryName(_app.BookPath(BookId)));
        File.WriteAllBytes(_app.BookPath(BookId), _book);
        _app.AddBook(BookId, downloaded: true);
    }

    [TearDown]
    public void TearDown() => _app.Dispose();

    [Test]
    public void Transfer_CopiesDownloadedBookToKindleDocumentsAndRecordsIt()
    {
        var request = KindleTransferRequest.DownloadAndDelete(new[] { BookId }, Array.Empty<long>());

        var result = new KindleTransferManager(_app.Container).Transfer(request).Wait();

        Assert.That(result, Is.EqualTo(Option.Some<Guid, KindleTransferError>(request.RequestId)));
        Assert.That(File.ReadAllBytes(Path.Combine(_app.KindleRoot, "documents", "4711.azw")), Is.EqualTo(_book));
        Assert.That(_app.Read(realm => realm.All<KindlePublicationTransfer>().Single().RemoteId), Is.EqualTo(BookId));
        Assert.That(_app.Read(realm => realm.All<KindlePublication>().Single().DeviceStatus), Is.EqualTo(KindleDevicePublicationStatus.PublicationAtDevice));
    }

    [Test]
    public void Transfer_WithoutNetwork_AnswersNoNetworkAndCopiesNothing()
    {
        _app.Connectivity.Setup(c => c.IsConnected).Returns(false);
        var request = KindleTransferRequest.DownloadAndDelete(new[] { BookId }, Array.Empty<long>());

        var result = new KindleTransferManager(_app.Container).Transfer(request).Wait();

        Assert.That(result, Is.EqualTo(Option.None<Guid, KindleTransferError>(KindleTransferError.NoNetwork(request.RequestId))));
        Assert.That(Directory.Exists(Path.Combine(_app.KindleRoot, "documents")), Is.False);
    }

    /// <summary>
    /// A book not downloaded yet whose download ends before its request returns: the queue tells
    /// it is empty at once, and the transfer still ends with the book on the Kindle.
    /// </summary>
    [Test]
    public void Transfer_ABookDownloadedBeforeItsRequestReturns_EndsAndCopiesItToTheKindle()
    {
        const long newBookId = 4712;
        _app.AddBook(newBookId, downloaded: false);
        var queueEmpty = new Subject<Unit>();
        var downloads = new Mock<IKindlePublicationDownloadService>();
        downloads.Setup(d => d.DownloadQueueEmptyStream).Returns(queueEmpty);
        downloads.Setup(d => d.DownloadQueue).Returns(new HashSet<Guid>());
        downloads.Setup(d => d.RequestDownload(newBookId)).Returns(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_app.BookPath(newBookId)));
            File.WriteAllBytes(_app.BookPath(newBookId), _book);
            _app.RealmFactory.WithRealm(realm => realm.Write(() =>
            {
                var publication = realm.All<KindlePublication>().ToList().Single(p => p.RemoteId == newBookId);
                publication.IsDownloaded = true;
                publication.ContentValue.IsDownloaded = true;
            }));
            queueEmpty.OnNext(Unit.Default);
            return true;
        });
        _app.Container.RegisterType(() => downloads.Object);
        var request = KindleTransferRequest.DownloadAndDelete(new[] { newBookId }, Array.Empty<long>());

        var transfer = Task.Run(() => new KindleTransferManager(_app.Container).Transfer(request).Wait());

        Assert.That(transfer.Wait(TimeSpan.FromSeconds(20)), Is.True, "the transfer never ended");
        Assert.That(File.ReadAllBytes(Path.Combine(_app.KindleRoot, "documents", "4712.azw")), Is.EqualTo(_book));
    }

    /// <summary>
    /// Sending a book from the app: the transfer handler asks for the transfer, the platform's
    /// transfer service (here: the head's part, as Ralmetra.Mobile.Kindle's KindleTransferService does) runs it, and
    /// the handler reports the result once the book is in the Kindle's folder.
    /// </summary>
    [Test]
    public void TransferHandler_SendsABookIntoTheKindleFolder_AndReportsTheResult()
    {
        ImmediateScheduleProvider.Instance.Init(true);
        var handler = new KindleTransferHandler();
        using var transferService = EventsHub.EventsStream<KindleSyncEvents.TransferRequested>()
            .Subscribe(requested => new KindleTransferManager(_app.Container).Transfer(requested.Request).Wait());
        var results = new List<Option<Guid, KindleTransferError>>();
        var inProgress = new List<bool>();
        using var resultSubscription = handler.TransferResultStream.Subscribe(results.Add);
        using var progressSubscription = handler.TransferInProgressStream.Subscribe(inProgress.Add);
        var request = KindleTransferRequest.DownloadAndDelete(new[] { BookId }, Array.Empty<long>());

        handler.HandleTransfer(request);

        Assert.That(File.ReadAllBytes(Path.Combine(_app.KindleRoot, "documents", "4711.azw")), Is.EqualTo(_book));
        Assert.That(results, Is.EqualTo(new[] { Option.Some<Guid, KindleTransferError>(request.RequestId) }));
        Assert.That(inProgress, Is.EqualTo(new[] { false, true, false }));
    }

    /// <summary>
    /// A Kindle as a folder: its books stand in "documents", named by remote id.
    /// </summary>
    private sealed class FolderKindle : IKindleDevice
    {
        public void DeleteRalmetraPublications(string rootPath, IReadOnlyCollection<long> publicationRemoteIds)
        {
            foreach (var id in publicationRemoteIds)
            {
                File.Delete(Path.Combine(rootPath, "documents", id + ".azw"));
            }
        }

        public IEnumerable<IKindlePublicationOnDevice> ListRalmetraPublications(string rootPath)
        {
            var documents = Path.Combine(rootPath, "documents");
            return Directory.Exists(documents)
                ? Directory.GetFiles(documents, "*.azw").Select(f => new KindlePublicationOnDevice(long.Parse(Path.GetFileNameWithoutExtension(f)), f, string.Empty)).ToList()
                : new List<IKindlePublicationOnDevice>();
        }

        public void StorePublication(string rootPath, string fileName, Stream dataStream)
        {
            var documents = Directory.CreateDirectory(Path.Combine(rootPath, "documents"));
            using var file = File.Create(Path.Combine(documents.FullName, fileName));
            dataStream.CopyTo(file);
        }

        public void UpdatePublicationsLicense(IList<IKindlePublicationOnDevice> publicationsOnDevice, DateTimeOffset expirationDate)
        {
        }

        public Option<ReadLocation> GetReadingStats(string rootPath, long publicationId) => Option.None<ReadLocation>();
    }
}
