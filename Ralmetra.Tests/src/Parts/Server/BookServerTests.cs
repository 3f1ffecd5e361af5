using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using StubServer;

namespace Ralmetra.Tests.Parts.Server
{
    [TestFixture]
    public class BookServerTests
    {
        private string _folder;
        private BookServer _server;
        private CoreWrapper _core;
        private int _port;

        [SetUp]
        public void SetUp()
        {
            _folder = Directory.CreateTempSubdirectory().FullName;
            using (var zip = ZipFile.Open(Path.Combine(_folder, "lalka.epub"), ZipArchiveMode.Create))
            {
                Write(zip, "META-INF/container.xml", "<container><rootfiles><rootfile full-path=\"c.opf\"/></rootfiles></container>");
                Write(zip, "c.opf", "<package xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:opf=\"http://www.idpf.org/2007/opf\"><metadata><dc:title>Lalka</dc:title>"
                    + "<dc:creator opf:role=\"aut\">B. Prus</dc:creator></metadata><manifest><item id=\"t\" href=\"t.html\" media-type=\"application/xhtml+xml\"/></manifest>"
                    + "<spine><itemref idref=\"t\"/></spine></package>");
                Write(zip, "t.html", "<html/>");
            }

            _port = LocalHttpServer.FreePort();
            _server = new BookServer(_port, _folder, "jan", "secret");
            _server.Start();
            _core = new CoreWrapper("127.0.0.1", _port, "/svc/sync/core.aspx");
        }

        [TearDown]
        public void TearDown()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Test]
        public void Login_WithTheAccount_SucceedsWithoutSubscription()
        {
            LoginUnlimitedResponse login = LogIn();

            Assert.That(_core.IsAuthenticated, Is.True);
            Assert.That(login.State, Is.EqualTo(UnlimitedState.NEW_USER));
        }

        [Test]
        public void Login_WithWrongPassword_IsRefused()
        {
            long deviceId = Activate();

            Assert.Throws<SecurityException>(() => _core.Login(Bytes("jan"), Bytes("wrong"), deviceId, "1", 0, 0));
            Assert.That(_core.IsAuthenticated, Is.False);
        }

        [Test]
        public void DocumentList_HoldsTheFolderBooks_AndDownloadReturnsTheFile()
        {
            LogIn();

            var document = _core.ListDocuments(new List<AbstractQueryFilter>()).Single();
            var download = _core.GetDocument(document.Id, document.Version);

            Assert.That((document.Name, document.Publisher), Is.EqualTo(("Lalka", "B. Prus")));
            var bytes = new MemoryStream();
            download.DataStream.CopyTo(bytes);
            Assert.That(bytes.ToArray(), Is.EqualTo(File.ReadAllBytes(Path.Combine(_folder, "lalka.epub"))));
        }

        [Test]
        public void Sync_PositionSentComesBackInTheNextSync()
        {
            LogIn();
            var position = new SimpleBookSync(1, CustomSyncType.BOOK_LAST_POS) { Value = 4242, ModificationTimestamp = 1000 };
            Assert.That(_core.GetSyncList(new[] { position.SynchronizationId }, CustomSyncType.BOOK_LAST_POS).ExportItemCount, Is.EqualTo(1));
            _core.Export(new List<AbstractSyncItem> { position });

            var changed = _core.GetSyncList(new SyncItemId[0], CustomSyncType.BOOK_LAST_POS).ImportItems;
            var import = new ImportRequest();
            import.add(AbstractBookSyncItem.InterpretId(changed.Single().Id), CustomSyncType.BOOK_LAST_POS);
            var imported = (SimpleBookSync)_core.Import(import).Single();

            Assert.That(imported.Value, Is.EqualTo(4242));
        }

        [Test]
        public async Task OperatorPage_GivesATokenThatActivatesTheDeviceForTheAccount()
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{_port}/") };
            Assert.That(await http.GetStringAsync("talvozo/login/?appMode=true"), Does.Contain("<form"));
            var answer = await http.PostAsync("talvozo/login/?appMode=true", new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = "jan", ["password"] = "secret" }));
            string page = await answer.Content.ReadAsStringAsync();
            var message = Newtonsoft.Json.Linq.JObject.Parse(WebUtility.HtmlDecode(page.Split("<pre id=\"message\">")[1].Split("</pre>")[0]));
            Assert.That((string)message["type"], Is.EqualTo("APPPROXY:GSM_SSO_LOGIN"));
            string token = (string)message["data"]["token"];

            var activation = _core.ActivateDevice(Bytes("device-1"), token, Enum.Parse<Core.Comm.Domain>((string)message["data"]["domain"]), (string)message["data"]["login"]);
            _core.Login(Bytes("jan"), Bytes(activation.Token), activation.DeviceId, "1", 0, 0);

            Assert.That(activation.UserLogin, Is.EqualTo("jan"));
            Assert.That(_core.IsAuthenticated, Is.True);
        }

        private LoginUnlimitedResponse LogIn() => _core.Login(Bytes("jan"), Bytes("secret"), Activate(), "1", 0, 0);

        private long Activate() => _core.ActivateDevice(Bytes("jan"), Bytes("secret"), Bytes("device-1")).DeviceId;

        private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        private static void Write(ZipArchive zip, string name, string text)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }
    }
}
