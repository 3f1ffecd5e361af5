using System.Net.Http;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Download;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Common.Storage;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.FileSystem;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Update;
using Ralmetra.Kindle.UsbCommon;
using StubServer;

namespace Ralmetra.Tests.Parts.Kindle
{
    /// <summary>The desktop program's sign-in through its own server setting and connection factory.</summary>
    [TestFixture]
    public class DesktopConnectionTests
    {
        private string _root;
        private BookServer _server;
        private string _setting;
        private bool _catalogueSsl;

        [SetUp]
        public void SetUp()
        {
            _root = Directory.CreateTempSubdirectory("kindle-connection").FullName;
            _server = new BookServer(LocalHttpServer.FreePort(), Directory.CreateDirectory(Path.Combine(_root, "books")).FullName, "jan", "secret");
            _server.Start();
            _setting = Environment.GetEnvironmentVariable(AppConstants.ServerSetting);
            _catalogueSsl = CatalogueConnection.UseSsl;
            Environment.SetEnvironmentVariable(AppConstants.ServerSetting, $"http://127.0.0.1:{_server.Port}/");
            Environment.SetEnvironmentVariable("RALMETRA_KINDLE_ANALYTICS", $"http://127.0.0.1:{_server.Port}/collect");
        }

        [TearDown]
        public void TearDown()
        {
            Environment.SetEnvironmentVariable(AppConstants.ServerSetting, _setting);
            Environment.SetEnvironmentVariable("RALMETRA_KINDLE_ANALYTICS", null);
            CatalogueConnection.UseSsl = _catalogueSsl;
            _server.Dispose();
            Directory.Delete(_root, true);
        }

        private (ISyncManager Sync, IKindleDatabase Db) Create()
        {
            IKindleDatabase db = new JsonDb(new PlainSerializer(), Path.Combine(_root, "db.json"));
            var settings = new ConnectionSettings(db);
            ISyncManager sync = new SyncManager(new BookStorage(Directory.CreateDirectory(Path.Combine(_root, "cache")).FullName), db,
                new DummySecurity(), Platform.MacOs, new ConnectionFactory(settings), settings, Mock.Of<ICountryService>(), Mock.Of<ICoverDownloadService>());
            return (sync, db);
        }

        [Test]
        public async Task SignIn_ReachesTheServerTheSettingNames_OnPlainHttp()
        {
            var (sync, db) = Create();

            Assert.That(await sync.SignInAsync("jan", "secret"), Is.Not.Null);
            Assert.That(db.App.ServerAddress, Is.EqualTo($"127.0.0.1:{_server.Port}"));
        }

        /// <summary>The main window of a signed-in user, as the program's controller shows it: the service's banner, whose click opens its link.</summary>
        [Test, Platform("Linux")]
        public async Task MainWindow_ShowsTheServicesBanner_AndItsClickOpensTheBannersLink()
        {
            var (sync, db) = Create();
            await sync.SignInAsync("jan", "secret");
            var settings = new ConnectionSettings(db);
            var dispatcher = new Mock<IUIDispatcher>();
            dispatcher.Setup(d => d.RunOnUIThread(It.IsAny<Action<object>>(), It.IsAny<object>()))
                .Callback((Action<object> action, object state) => Xwt.Application.Invoke(() => action(state)));
            // The controller is made once the toolkit runs, as the program's start makes it.
            Action show = () => new Controller(Mock.Of<IUsbHandler>(), sync, new ConnectionFactory(settings), Mock.Of<IBooksStorage>(), db, new DummySecurity(),
                Mock.Of<IMobiTextLengthRetriever>(), dispatcher.Object, Mock.Of<UpdateChecker>(), settings, Mock.Of<ICountryService>(), Mock.Of<ICoverDownloadService>()).ShowMainWindow();

            string output = null;
            string opened = LoginViewTests.OpenedThroughTheShell(() => output = LoginViewTests.RunWindows(show, "wait 2\n3\nwait 1\nquit\n"));

            Assert.That(opened, Is.EqualTo($"http://{_server.Address}/promo/kindle\n"), output);
        }

        [Test]
        public void SignIn_WithAWrongPassword_FailsWithForbidden()
        {
            var (sync, _) = Create();

            var error = Assert.ThrowsAsync<HttpRequestException>(() => sync.SignInAsync("jan", "wrong"));
            Assert.That(error.Message, Does.Contain("403"));
        }
    }
}
