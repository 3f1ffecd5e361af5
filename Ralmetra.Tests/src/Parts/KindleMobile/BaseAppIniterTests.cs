using System.Reactive.Linq;
using Optional;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Tests.Parts.KindleMobile;

[TestFixture]
public class BaseAppIniterTests
{
    private sealed class AppIniter : BaseAppIniter
    {
        protected override bool CanSetTheme => false;

        protected override void SetTheme(ISettingsReader settingsReader)
        {
        }
    }

    [Test]
    public void FirstPreInitOpensTheDatabaseWithDefaultsAndTheFallbackServer()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "app-init-" + Guid.NewGuid().ToString("N"))).FullName;
        AccountSettings.DefaultCountry = Country.Poland;
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        var container = IoCContainer.Instance;
        MobileDbModuleConfiguration.ConfigureContainer(container);
        KindleDbModuleConfigurationNew.ConfigureContainer(container);
        container.RegisterConstant(Mock.Of<IDatabasePathProvider>(p => p.ProvideDbPath() == Path.Combine(dir, "app.realm") && p.DatabaseExists(false) == false));
        container.RegisterConstant(Mock.Of<IKindleDatabasePathProvider>(p => p.ProvideDbPath() == Path.Combine(dir, "kindle.realm")));
        container.RegisterConstant(Mock.Of<IKeyProvider>(k => k.GenerateNewKey() == new byte[64]));
        container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.DocumentsDir == dir));
        container.RegisterConstant(Mock.Of<IKindlePlatformInfo>(p => p.KindleDocumentsDir == dir));
        container.RegisterConstant(Mock.Of<IResolverSynchronizer>());
        var countries = new Mock<ICountryService>();
        countries.Setup(c => c.ResolveServerAddress(It.IsAny<Country>()))
            .Returns(Option.None<ServerConfig, ResolveServerAddressError>(ResolveServerAddressError.NoNetworkError));
        container.RegisterConstant(countries.Object);
        var initer = new AppIniter();

        initer.PreInit().Wait();

        Assert.That(initer.IsDbInitialized, Is.True);
        var settings = container.Resolve<ISettingsReader>();
        Assert.That(settings.GetSettings(config => config.ServerAddress), Is.EqualTo(ServerConfig.GetFallbackConfig(Country.Poland).SyncAddress));
    }
}
