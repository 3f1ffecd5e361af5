using Optional;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Download;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.FileSystem;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Core.MobiSlim;
using Ralmetra.Tests.Parts.Mobi;
using StubServer;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class SynchronizationFlowTests
    {
        private string _root;
        private BookServer _server;

        [SetUp]
        public void SetUp()
        {
            _root = Directory.CreateTempSubdirectory("kindle-sync").FullName;
            var books = Directory.CreateDirectory(Path.Combine(_root, "books")).FullName;
            // The server numbers the book as the id its MOBI header carries, as the real service does.
            File.WriteAllText(Path.Combine(books, ServerState.FileName), "{\"NextBookId\":12345}");
            File.WriteAllBytes(Path.Combine(books, "lalka.mobi"), MobiBooks.RalmetraBook());
            _server = new BookServer(LocalHttpServer.FreePort(), books, "jan", "secret");
            _server.Start();
        }

        [TearDown]
        public void TearDown()
        {
            _server.Dispose();
            Directory.Delete(_root, true);
        }

        private (SynchronizationFlow Flow, IKindleDatabase Db, ISyncManager Sync) Create()
        {
            var factory = new Mock<IConnectionFactory>();
            factory.Setup(f => f.CreateCore()).Returns(() => new CoreWrapper("127.0.0.1", _server.Port, "/svc/sync/core.aspx"));
            var storage = new BookStorage(Directory.CreateDirectory(Path.Combine(_root, "cache")).FullName);
            IKindleDatabase db = new JsonDb(new PlainSerializer(), Path.Combine(_root, "db.json"));
            ISyncManager sync = new SyncManager(storage, db, new DummySecurity(), Platform.MacOs, factory.Object,
                Mock.Of<IConnectionSettings>(), Mock.Of<ICountryService>(), Mock.Of<ICoverDownloadService>());
            var kindle = new MountedDevice(new GenericUsbDevice("B00E1234567890AB", Directory.CreateDirectory(Path.Combine(_root, "kindle")).FullName));
            return (new SynchronizationFlow(db, sync, storage, new DefaultLengthRetriever(), kindle), db, sync);
        }

        [Test]
        public async Task PaidPlan_BooksPickedAreCopiedToTheKindle_AndTheNextSyncSendsTheirReadingStats()
        {
            var paidUntil = DateTime.UtcNow.AddDays(30);
            _server.SetPaidUntil(paidUntil);
            var (flow, db, sync) = Create();
            var unlimited = await sync.LoginAsync("jan", "secret");
            Assert.That((unlimited.PacketName, unlimited.MaxKindleCount), Is.EqualTo(("Unlimited, one month", 1)), "the account check's plan and Kindle count");

            Assert.That(await flow.SyncAsync(), Is.EqualTo(Option.Some<SyncFlowState, string>(SyncFlowState.BookSelectionRequired)));
            Assert.That(db.User.AvailableBooks.Select(b => b.DeviceStatus), Is.EqualTo(new[] { DeviceBookStatus.New }));
            await flow.TransferBooks(Array.Empty<BookMeta>(), db.User.AvailableBooks.ToArray());

            string docs = Path.Combine(_root, "kindle", "documents");
            Assert.That(File.ReadAllBytes(Path.Combine(docs, "12345.azw")).Length, Is.EqualTo(MobiBooks.RalmetraBook().Length));
            var mbp = new byte[216];
            mbp[214] = 3; mbp[215] = 9;  // furthest reading point 777 (big-endian)
            File.WriteAllBytes(Path.Combine(docs, "12345.mbp"), mbp);

            await flow.SyncAsync();
            Assert.That(_server.State.WordsRead.GetValueOrDefault(12345), Is.GreaterThan(0));
            using var copied = File.OpenRead(Path.Combine(docs, "12345.azw"));
            Assert.That((await SlimMobiFile.LoadAsync(copied)).PrimaryHeader.EndLicenseDate, Is.EqualTo(paidUntil).Within(TimeSpan.FromMinutes(1)), "the licence end of the paid period");
        }

        [Test]
        public async Task PaidPlan_AMobiWithoutItsIdAndWatermark_LandsOnTheKindleAsTheServerServesIt()
        {
            File.WriteAllBytes(Path.Combine(_root, "books", "lalka.mobi"), MobiBooks.Pdb("Lalka", MobiBooks.Record0(6, 4, "Lalka"), MobiBooks.Ascii("text")));
            _server.Library.Scan();
            _server.SetPaidUntil(DateTime.UtcNow.AddDays(30));
            var (flow, db, sync) = Create();
            await sync.LoginAsync("jan", "secret");
            await flow.SyncAsync();
            await flow.TransferBooks(Array.Empty<BookMeta>(), db.User.AvailableBooks.ToArray());

            using var client = new System.Net.Http.HttpClient();
            byte[] served = await client.GetByteArrayAsync($"http://{_server.Address}/kindle/content/12345");
            Assert.That(File.ReadAllBytes(Path.Combine(_root, "kindle", "documents", "12345.azw")), Is.EqualTo(served));
        }

        [Test]
        public async Task UnpaidPlan_StopsAfterUpdatingTheAccount()
        {
            var (flow, _, sync) = Create();
            await sync.LoginAsync("jan", "secret");

            Assert.That(await flow.SyncAsync(), Is.EqualTo(Option.Some<SyncFlowState, string>(SyncFlowState.UserDataUpdated)));
            Assert.That(Directory.Exists(Path.Combine(_root, "kindle", "documents")) &&
                        Directory.EnumerateFiles(Path.Combine(_root, "kindle", "documents"), "*.azw").Any(), Is.False);
        }
    }
}
