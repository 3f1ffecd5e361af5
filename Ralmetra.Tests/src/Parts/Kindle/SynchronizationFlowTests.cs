using Optional;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Download;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.FileSystem;
using Ralmetra.Kindle.MacUsb;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Update;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Core.MobiSlim;
using Ralmetra.Tests.Parts.Mobi;
using StubServer;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class SynchronizationFlowTests
    {
        private string _root;
        private BookServer _server;
        private IConnectionFactory _factory;
        private BookStorage _storage;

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
            Environment.SetEnvironmentVariable("RALMETRA_KINDLE_ANALYTICS", $"http://127.0.0.1:{_server.Port}/collect");
        }

        [TearDown]
        public void TearDown()
        {
            Environment.SetEnvironmentVariable("RALMETRA_KINDLE_ANALYTICS", null);
            _server.Dispose();
            Directory.Delete(_root, true);
        }

        private (SynchronizationFlow Flow, IKindleDatabase Db, ISyncManager Sync) Create()
        {
            var factory = new Mock<IConnectionFactory>();
            factory.Setup(f => f.CreateCore()).Returns(() => new CoreWrapper("127.0.0.1", _server.Port, "/svc/sync/core.aspx"));
            _factory = factory.Object;
            _storage = new BookStorage(Directory.CreateDirectory(Path.Combine(_root, "cache")).FullName);
            IKindleDatabase db = new JsonDb(new PlainSerializer(), Path.Combine(_root, "db.json"));
            ISyncManager sync = new SyncManager(_storage, db, new DummySecurity(), Platform.MacOs, _factory,
                Mock.Of<IConnectionSettings>(), Mock.Of<ICountryService>(), Mock.Of<ICoverDownloadService>());
            var kindle = new MountedDevice(new GenericUsbDevice("B00E1234567890AB", Directory.CreateDirectory(Path.Combine(_root, "kindle")).FullName));
            return (new SynchronizationFlow(db, sync, _storage, new DefaultLengthRetriever(), kindle), db, sync);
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

        /// <summary>
        /// The program's start (its controller on the toolkit's loop, the folder's Kindle handler) with auto sync on and
        /// the account's Kindle attached: the detected Kindle's sync shows the book selection, and the book picked there
        /// is copied to the Kindle.
        /// </summary>
        [Test]
        public async Task ProgramStart_WithAutoSyncAndTheAccountsKindleAttached_ShowsTheSelection_AndCopiesThePick()
        {
            _server.SetPaidUntil(DateTime.UtcNow.AddDays(30));
            var (flow, db, sync) = Create();
            await sync.LoginAsync("jan", "secret");
            await flow.SyncAsync();
            flow.Dispose();
            db.App.IsAutoSync = true;
            string kindle = Path.Combine(_root, "kindle");
            new MountedDevice(new GenericUsbDevice(kindle)).SaveKindleIdToFile("B00E1234567890AB");
            using var handler = new MacUsbHandler(new XwtDispatcher()) { MountedKindleFolder = kindle };
            Controller controller = null;
            Action start = () =>
            {
                // The program's grid and search field on the toolkit's engine, as its Main registers them.
                var engine = Xwt.Backends.ToolkitEngineBackend.GetToolkitBackend<Xwt.Mac.MacEngine>();
                engine.RegisterBackend<Ralmetra.Kindle.Common.Widgets.IBooksGridViewBackend, Ralmetra.Kindle.OSX.Widgets.BooksGridViewBackend>();
                engine.RegisterBackend<Ralmetra.Kindle.Common.Widgets.ISearchEntryBackend, Ralmetra.Kindle.OSX.Widgets.SearchEntry.SearchEntryBackend>();
                controller = new Controller(handler, sync, _factory, _storage, db, new DummySecurity(), new DefaultLengthRetriever(), new XwtDispatcher(),
                    Mock.Of<UpdateChecker>(), Mock.Of<IConnectionSettings>(), Mock.Of<ICountryService>(),
                    Mock.Of<ICoverDownloadService>(c => c.CoverDownloadedStream == System.Reactive.Linq.Observable.Never<CoverDownloadItem>()));
                controller.OnShowNotification += (title, text, isError) => Task.CompletedTask;
                _ = controller.Loaded(false);
            };

            string book = Path.Combine(kindle, "documents", "12345.azw");
            string Item(string printed, string text) => Regex.Matches(printed, @"(\d+)\) <[^\n]*" + Regex.Escape(text)).LastOrDefault()?.Groups[1].Value;
            string output = LoginViewTests.RunWindows(start, printed => new InputOnceShown(printed,
                p => Item(p, "Lalka"),
                p => p.Contains("[x] | Lalka") ? Item(p, TextResources.Synchronize + ">") : null,
                _ => File.Exists(book) ? "quit" : null));
            controller?.Dispose();

            Assert.That(File.Exists(book), output);
        }

        /// <summary>Standard input whose next line each step makes from what was printed, once it can (60 s at most, then "quit").</summary>
        private sealed class InputOnceShown(Func<string> printed, params Func<string, string>[] steps) : TextReader
        {
            private int _step;

            public override string ReadLine()
            {
                if (_step >= steps.Length)
                {
                    return null;
                }

                var deadline = DateTime.UtcNow.AddSeconds(60);
                string line;
                while ((line = steps[_step](printed())) == null && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(100);
                }

                _step = line == null ? steps.Length : _step + 1;
                return line ?? "quit";
            }
        }

        /// <summary>A paid account's flow after its sync, the server holding the file as a MOBI of that title without its id and watermark.</summary>
        private async Task<(SynchronizationFlow Flow, IKindleDatabase Db)> PaidAndSyncedWithAPlainMobi(string file, string title)
        {
            File.WriteAllBytes(Path.Combine(_root, "books", file), MobiBooks.Pdb(title, MobiBooks.Record0(6, 4, title), MobiBooks.Ascii("text")));
            _server.Library.Scan();
            _server.SetPaidUntil(DateTime.UtcNow.AddDays(30));
            var (flow, db, sync) = Create();
            await sync.LoginAsync("jan", "secret");
            await flow.SyncAsync();
            return (flow, db);
        }

        [Test]
        public async Task PaidPlan_AMobiWithoutItsIdAndWatermark_LandsOnTheKindleAsTheServerServesIt()
        {
            var (flow, db) = await PaidAndSyncedWithAPlainMobi("lalka.mobi", "Lalka");
            await flow.TransferBooks(Array.Empty<BookMeta>(), db.User.AvailableBooks.ToArray());

            using var client = new System.Net.Http.HttpClient();
            byte[] served = await client.GetByteArrayAsync($"http://{_server.Address}/kindle/content/12345");
            Assert.That(File.ReadAllBytes(Path.Combine(_root, "kindle", "documents", "12345.azw")), Is.EqualTo(served));
        }

        [Test]
        public async Task PaidPlan_ASecondTransferAfterTheFirst_CopiesItsBookToTheKindleToo()
        {
            var (flow, db) = await PaidAndSyncedWithAPlainMobi("potop.mobi", "Potop");
            var books = db.User.AvailableBooks.ToArray();
            await flow.TransferBooks(Array.Empty<BookMeta>(), books.Take(1));

            await flow.TransferBooks(Array.Empty<BookMeta>(), books.Skip(1));

            Assert.That(File.Exists(Path.Combine(_root, "kindle", "documents", books[1].Id + ".azw")), Is.True);
        }

        [Test]
        public async Task PaidPlan_ACopyToTheKindleFailingWithAnIOError_IsReportedAsTheBooksFailure()
        {
            var (flow, db) = await PaidAndSyncedWithAPlainMobi("potop.mobi", "Potop");
            File.WriteAllText(Path.Combine(_root, "kindle", "documents"), "a file where the Kindle's documents folder goes");
            var failed = new List<long>();
            flow.OnBookContentDownloadFailed += (book, _, _) => failed.Add(book.Id);

            var books = db.User.AvailableBooks.Take(1).ToArray();
            await flow.TransferBooks(Array.Empty<BookMeta>(), books);

            Assert.That(failed, Is.EqualTo(new[] { books[0].Id }));
        }

        [Test]
        public async Task ASecondTransferStartedWhileTheFirstRuns_ReleasesThoseWaitingForTheFirst()
        {
            var (_, db, sync) = Create();
            await sync.LoginAsync("jan", "secret");
            var session = new TaskCompletionSource<ISyncSession>();
            var heldSync = new Mock<ISyncManager>();
            heldSync.Setup(s => s.LoginAsync(It.IsAny<LoginData>(), It.IsAny<IMountedDevice>(), It.IsAny<ReadBookData[]>())).Returns(session.Task);
            var kindle = new MountedDevice(new GenericUsbDevice("B00E1234567890AB", Path.Combine(_root, "kindle")));
            var flow = new SynchronizationFlow(db, heldSync.Object, _storage, new DefaultLengthRetriever(), kindle);

            var first = flow.TransferBooks(Array.Empty<BookMeta>(), Array.Empty<BookMeta>());
            var waiting = flow.WaitForSyncToEnd();
            var second = flow.TransferBooks(Array.Empty<BookMeta>(), Array.Empty<BookMeta>());
            session.SetException(new System.Net.WebException("offline"));
            await Task.WhenAll(first, second);

            Assert.That(waiting.Wait(TimeSpan.FromSeconds(5)), Is.True);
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
