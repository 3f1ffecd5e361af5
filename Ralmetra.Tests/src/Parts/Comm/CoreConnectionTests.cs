using System.Net;
using System.Security.Cryptography;
using System.Text;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Drm;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;

namespace Ralmetra.Tests.Parts.Comm
{
    /// <summary>
    /// CoreConnection (through CoreWrapper) against a core service on 127.0.0.1 that reads the
    /// requests with RequestFactory and answers with the project's own response packets.
    /// </summary>
    public class CoreConnectionTests
    {
        private const string Session = "0123456789abcdef0123456789abcdef";
        private const string CorePath = "/svc/sync/core.aspx";

        private HttpListener listener;
        private int port;
        private Func<Packet, Packet> answer;
        private string restCall;
        private List<Packet> received;

        [SetUp]
        public void StartServer()
        {
            received = new List<Packet>();
            port = LocalHttpServer.FreePort();
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        [TearDown]
        public void StopServer()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var body = new MemoryStream();
                if (context.Request.Url.AbsolutePath.StartsWith("/svc/catalogue/"))
                {
                    restCall = context.Request.Url.AbsolutePath + "?" + new StreamReader(context.Request.InputStream).ReadToEnd();
                    new RecycleResponse { RecyclesLeft = 2 }.ToStream(new BinaryWriter(body));
                }
                else
                {
                    var request = RequestFactory.ReadBinaryRequest(new BinaryReader(context.Request.InputStream));
                    received.Add(request);
                    answer(request).ToStream(new BinaryWriter(body));
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
                context.Response.Close();
            }
        }

        private CoreWrapper Connect()
        {
            return new CoreWrapper("127.0.0.1", port, CorePath);
        }

        private static LoginUnlimitedResponse Login(CoreWrapper connection)
        {
            return connection.Login(new byte[] { 1 }, new byte[] { 2 }, 42, "5.0", 0, 1);
        }

        [Test]
        public void LoginThenListDocuments()
        {
            var book = new DocumentListItem { Id = 5, Name = "Book", Version = 2, Size = 100 };
            answer = request => request is LoginRequest
                ? new LoginUnlimitedResponse { SessionId = Session }
                : new DocListResp { DocumentCount = 1, RawData = book.toByteArray() };
            var connection = Connect();

            Assert.That(Login(connection).SessionId, Is.EqualTo(Session));
            var documents = connection.ListDocuments(new List<AbstractQueryFilter>
            {
                new DocumentListFilter { Type = (short)FilterTypes.DOCUMENT_CONTENT_TYPE, Argument = DocumentContentType.Epub }
            });

            var listed = documents.Single();
            Assert.That(listed.Id, Is.EqualTo(5));
            Assert.That(listed.Name, Is.EqualTo("Book"));
            Assert.That(listed.Version, Is.EqualTo(2));
            var listRequest = (DocListRequest)received[1];
            Assert.That(listRequest.SessionId, Is.EqualTo(Session));
            Assert.That(AbstractQueryFilter.readFilter(listRequest.FilterData).Argument, Is.EqualTo(DocumentContentType.Epub));
        }

        [Test]
        public void CatalogueCallPostsItsArgumentsAndReadsTheAnswer()
        {
            var request = new RecycleDeviceReq("127.0.0.1/svc/catalogue") { UserName = "anna", Password = "secret", DeviceId = 42 };

            var response = new CatalogueConnectionNew("127.0.0.1", port).SendNew<RecycleResponse>(request, false);

            Assert.That(response.RecyclesLeft, Is.EqualTo(2));
            Assert.That(restCall, Is.EqualTo("/svc/catalogue/unlimited/recycle/?dev=42&pass=secret&user=anna"));
        }

        [Test]
        public void ErrorReplyBecomesItsException()
        {
            answer = request => new ErrorResponse(Errors.ERR_WRONG_PASS);

            var error = Assert.Throws<SecurityException>(() => Login(Connect()));

            Assert.That(error.Error, Is.EqualTo(Errors.ERR_WRONG_PASS));
        }

        [Test]
        public void MaintenanceReplyBecomesTheMaintenanceError()
        {
            using var server = new LocalHttpServer(request => (555, "Back soon"));

            var error = Assert.Catch<ProtocolException>(() => Login(new CoreWrapper("127.0.0.1", new Uri(server.BaseUrl).Port, CorePath)));

            Assert.That(error.Error, Is.EqualTo(Errors.ERR_MAINTENANCE));
        }

        [Test]
        public void CatalogueMaintenanceReplyBecomesTheMaintenanceError()
        {
            using var server = new LocalHttpServer(request => (555, "Back soon"));
            var request = new RecycleDeviceReq("127.0.0.1/svc/catalogue") { UserName = "anna", Password = "secret", DeviceId = 42 };

            var error = Assert.Catch<ProtocolException>(() =>
                new CatalogueConnectionNew("127.0.0.1", new Uri(server.BaseUrl).Port).SendNew<RecycleResponse>(request, false));

            Assert.That(error.Error, Is.EqualTo(Errors.ERR_MAINTENANCE));
        }

        [Test]
        public void DrmDownloadAsksTheLinksWholeServicePath()
        {
            using var server = new LocalHttpServer(request => (404, ""));
            var link = $"http://127.0.0.1:{new Uri(server.BaseUrl).Port}/svc/downloader/epub/ContentDownloader.svc/file/5.epub"
                + "?id=5&version=2&ttl=600000&ts=1&protocol=1&limit=1&type=0&auth=ab";

            Assert.Catch<WebException>(() => Connect().GetDocumentFromDrmServer(link, 42, "android"));

            Assert.That(server.Requests.Single().Path, Is.EqualTo("/svc/downloader/epub/ContentDownloader.svc/file/5.epub"));
        }

        [Test]
        public void DrmServerLinkWithoutAuthAndPlatformParsesBack()
        {
            var built = new DownloadRequest { Scheme = "http", Host = "127.0.0.1", ServerPath = "svc/downloader/epub/ContentDownloader.svc",
                FileName = "5.epub", SynIndex = "5", Version = 2, DeviceId = 42 };

            var parsed = new DownloadRequest(built.getServerUrl());

            Assert.That(parsed.getServerUrl(), Is.EqualTo(built.getServerUrl()));
        }

        [TestCase("secret")]
        [TestCase("a secret that is longer than the sixty-four bytes of one SHA-1 block")]
        public void DrmLinkIsSignedWithHmacSha1(string key)
        {
            var request = new DownloadRequest { SynIndex = "5", Version = 2, DeviceId = 42, Limit = 1 };
            var secret = Encoding.UTF8.GetBytes(key);
            var signed = Encoding.UTF8.GetBytes($"5242{request.ValidTimeMillis}{request.CreatedDate.Ticks}1");

            Assert.That(request.getHMac(secret), Is.EqualTo(Convert.ToHexString(HMACSHA1.HashData(secret, signed)).ToLowerInvariant()));
        }
    }
}
