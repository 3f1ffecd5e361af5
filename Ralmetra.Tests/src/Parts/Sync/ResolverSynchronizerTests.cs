using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Optional;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Properties;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using StubServer;

namespace Ralmetra.Tests.Parts.Sync;

/// <summary>
/// The app's resolver synchronizer: asks the resolver (the stub server on 127.0.0.1) for the
/// country's addresses, keeps them as pending, and a later Init makes them the server config.
/// </summary>
public class ResolverSynchronizerTests
{
    private string _folder;
    private BookServer _server;
    private Mock<IResolverProperties> _properties;
    private Mock<IAppConfig> _appConfig;
    private ResolverSynchronizer _synchronizer;

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory().FullName;
        int port = LocalHttpServer.FreePort();
        _server = new BookServer(port, _folder, "jan", "secret");
        _server.Start();

        var container = new DryIocAdapter();
        var factory = new Mock<IConnectionFactory>();
        factory.Setup(f => f.CreateResolver()).Returns(() => new ResolverClient($"http://127.0.0.1:{port}"));
        var reader = new Mock<ISettingsReader>();
        reader.Setup(r => r.GetSettings(It.IsAny<Func<IAccountSettings, Country>>())).Returns(Country.Poland);
        _appConfig = new Mock<IAppConfig>();
        var writer = new Mock<ISettingsWriter>();
        writer.Setup(w => w.WriteSettings(It.IsAny<Action<IAppConfig>>())).Callback<Action<IAppConfig>>(a => a(_appConfig.Object));
        _properties = new Mock<IResolverProperties>();
        container.RegisterConstant(factory.Object);
        container.RegisterConstant(Mock.Of<IConnectivity>(c => c.IsConnected));
        container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid));
        container.RegisterConstant(_properties.Object);
        container.RegisterConstant(reader.Object);
        container.RegisterConstant(writer.Object);
        _synchronizer = new ResolverSynchronizer(container);
    }

    [TearDown]
    public void TearDown()
    {
        _synchronizer.Dispose();
        _server.Dispose();
        Directory.Delete(_folder, true);
    }

    [Test]
    public async Task Sync_StoresTheResolversAnswerAsPending()
    {
        _synchronizer.Init();
        var result = _synchronizer.SyncResultStream.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

        _synchronizer.Sync();

        Assert.IsTrue((await result).HasValue);
        _properties.Verify(p => p.UpdatePending(It.Is<string>(a => a.Contains("127.0.0.1")), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<DateTimeOffset>()), Times.Once);
    }

    [Test]
    public void Init_WithNewerPendingData_SavesItAsTheServerConfig()
    {
        var expiry = DateTimeOffset.Now.AddHours(1);
        _properties.Setup(p => p.PendingExpirationDate).Returns(expiry.Some());
        _properties.Setup(p => p.PendingSyncHost).Returns("sync".Some());
        _properties.Setup(p => p.PendingMobileCatalogueHost).Returns("catalogue".Some());
        _properties.Setup(p => p.PendingBaseAddress).Returns("base".Some());

        _synchronizer.Init();

        _appConfig.Verify(c => c.SaveServerConfig(It.Is<ServerConfig>(s => s.SyncAddress == "sync" && s.BaseAddress == "base" && s.ExpirationDate == expiry)), Times.Once);
    }
}
