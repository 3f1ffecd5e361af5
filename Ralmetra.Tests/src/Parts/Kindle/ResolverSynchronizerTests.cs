using System.Net;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Moq;
using Optional.Unsafe;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Sync.Errors;
using Ralmetra.Kindle.Sync;
using StubServer;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class ResolverSynchronizerTests
    {
        private string _folder;
        private BookServer _server;
        private Mock<IKindleDatabase> _db;
        private ResolverSynchronizer _synchronizer;

        [SetUp]
        public void SetUp()
        {
            _folder = Directory.CreateTempSubdirectory().FullName;
            int port = LocalHttpServer.FreePort();
            _server = new BookServer(port, _folder, "jan", "secret");
            _server.Start();

            var factory = new Mock<IConnectionFactory>();
            factory.Setup(f => f.CreateResolver()).Returns(() => new ResolverClient($"http://127.0.0.1:{port}"));
            _db = new Mock<IKindleDatabase>();
            _db.Setup(d => d.Resolver).Returns(new Resolver());
            _db.Setup(d => d.App).Returns(new Application { CountryIsoCode = "PL" });
            _db.Setup(d => d.SaveAsync()).Returns(Task.CompletedTask);
            _synchronizer = new ResolverSynchronizer(factory.Object, new ResolverProperties(_db.Object), _db.Object);
        }

        [TearDown]
        public void TearDown()
        {
            _synchronizer.Dispose();
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        private async Task<Optional.Option<System.Reactive.Unit, ResolverSyncError>> SyncAsync()
        {
            var result = _synchronizer.SyncResultStream.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
            _synchronizer.Sync();
            return await result;
        }

        [Test]
        public async Task Sync_StoresTheAnswerAsPending_AndTheNextInitSavesIt()
        {
            _synchronizer.Init();
            Assert.That((await SyncAsync()).HasValue, Is.True);

            _synchronizer.Init();

            _db.Verify(d => d.SaveServerConfig(It.Is<ServerConfig>(c => c.SyncAddress != null)), Times.Once);
        }

        [Test]
        public async Task Sync_WithAWrongPassword_IsRefused()
        {
            _db.Setup(d => d.User).Returns(new User { Login = "jan", Password = "wrong" });
            _synchronizer.Init();

            var result = await SyncAsync();

            Assert.That(result.Match(_ => (ResolverSyncErrorCode?)null, e => e.ErrorCode), Is.EqualTo(ResolverSyncErrorCode.GeneralError));
        }
    }
}
