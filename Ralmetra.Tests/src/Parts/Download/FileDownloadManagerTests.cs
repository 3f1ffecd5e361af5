using System.Collections.Concurrent;
using System.Net.Http;
using Daltevan.DownloadManager;

namespace Ralmetra.Tests.Parts.Download
{
    [TestFixture]
    public class FileDownloadManagerTests
    {
        private sealed record Item(Uri SourceUri, string DestinationFileName, int Priority = 0) : IPriorityDownloadItem<int>
        {
            object ICloneable.Clone() => new Item(SourceUri, DestinationFileName, Priority);
        }

        private sealed class Receiver : IDownloadStreamReceiver<Item>
        {
            private static readonly HttpClient Client = new HttpClient();
            public long? ContentLength { get; private set; }
            public long? StartOffset => 0;

            public async Task<Stream> ReceiveStream(Item source)
            {
                var response = await Client.GetAsync(source.SourceUri, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                ContentLength = response.Content.Headers.ContentLength;
                return await response.Content.ReadAsStreamAsync();
            }
        }

        /// <summary>Writes each item to its file through the storage manager and records the callbacks.</summary>
        private sealed class FileManager : BaseFileDownloadManager<Item>
        {
            private readonly IStorageManager _storage = new StorageManager();
            private readonly ConcurrentDictionary<Item, Stream> _streams = new ConcurrentDictionary<Item, Stream>();
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            public readonly List<int?> Progress = new List<int?>();

            public FileManager() : base(new PriorityQueueManager<Item, int>()) { }

            protected override IDownloadStreamReceiver<Item> OnDownloadStreamRequested(Item downloadItem) => new Receiver();
            protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<Item> e) => Events.Add("started " + e.DownloadItem.SourceUri.AbsolutePath);
            protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e) =>
                _streams[(Item)e.DownloadItem] = _storage.OpenFileWrite(e.DownloadItem.DestinationFileName);

            public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e) =>
                _streams[(Item)e.DownloadItem].WriteAsync(e.ChunkBuffer, 0, e.ChunkLength);

            protected override void OnItemDownloadProgress(DownloadManagerItemProgressEventArgs<Item> e) => Progress.Add(e.Progress);
            protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<Item> e) { Close(e.DownloadItem); Events.Add("finished"); }
            protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<Item> e) { Close(e.DownloadItem); Events.Add("error " + e.Error.GetType().Name); }
            protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<Item> e) { Close(e.DownloadItem); Events.Add("cancelled"); }
            protected override void OnQueueItemRemoved(DownloadManagerQueueItemRemovedEventArgs<Item> e) => Events.Add("removed " + e.DownloadItem.SourceUri.AbsolutePath);

            private void Close(Item item)
            {
                if (_streams.TryRemove(item, out var stream)) stream.Dispose();
            }

            public string Next() => Events.TryTake(out var e, TimeSpan.FromSeconds(10)) ? e : "timeout";
        }

        private string _folder;

        [SetUp]
        public void SetUp() => Directory.CreateDirectory(_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));

        [TearDown]
        public void TearDown() => Directory.Delete(_folder, true);

        [Test]
        public void Download_FileOnLocalServer_IsWrittenToStorageWithProgressUpTo100()
        {
            var body = new string('x', 300_000);
            using var server = new LocalHttpServer(_ => (200, body));
            var manager = new FileManager();
            var target = Path.Combine(_folder, "book.epub");

            manager.Enqueue(new Item(new Uri(server.BaseUrl + "book"), target));
            manager.Start();

            Assert.AreEqual("started /book", manager.Next());
            Assert.AreEqual("finished", manager.Next());
            manager.WaitForEmptyQueue();
            Assert.AreEqual(body, File.ReadAllText(target));
            Assert.That(manager.Progress, Is.Ordered.And.Not.Empty);
            Assert.AreEqual(100, manager.Progress.Last());
            manager.Stop();
        }

        [Test]
        public void Download_ServerAnswers404_ReportsErrorAndEmptiesQueue()
        {
            using var server = new LocalHttpServer(_ => (404, "missing"));
            var manager = new FileManager();

            manager.Enqueue(new Item(new Uri(server.BaseUrl + "gone"), Path.Combine(_folder, "gone")));
            manager.Start();

            Assert.AreEqual("started /gone", manager.Next());
            Assert.AreEqual("error HttpRequestException", manager.Next());
            manager.WaitForEmptyQueue();
            CollectionAssert.IsEmpty(manager.GetQueue());
            manager.Stop();
        }

        [Test]
        public void Queue_HigherPriorityFirst_RemovedWaitingItemIsReportedAndNotDownloaded()
        {
            using var server = new LocalHttpServer(_ => (200, "data"));
            var manager = new FileManager();
            Item Make(string name, int priority) => new Item(new Uri(server.BaseUrl + name), Path.Combine(_folder, name), priority);

            manager.Enqueue(Make("low", 1));
            manager.Enqueue(Make("high", 10));
            Assert.IsFalse(manager.Enqueue(Make("high", 10)));
            manager.Enqueue(Make("dropped", 5));
            manager.RemoveFromQueue(Make("dropped", 5));
            manager.Start();

            Assert.AreEqual("removed /dropped", manager.Next());
            Assert.AreEqual("started /high", manager.Next());
            Assert.AreEqual("finished", manager.Next());
            Assert.AreEqual("started /low", manager.Next());
            Assert.AreEqual("finished", manager.Next());
            manager.Stop();
        }
    }
}
