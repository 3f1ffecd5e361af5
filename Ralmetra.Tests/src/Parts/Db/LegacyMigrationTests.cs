using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Migrator;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.LegacyDB;
using Realms;

namespace Ralmetra.Tests.Parts.Db;

[TestFixture]
public class LegacyMigrationTests
{
    private string _dir;

    [SetUp]
    public void SetUp() => Directory.CreateDirectory(_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));

    [TearDown]
    public void TearDown() => Directory.Delete(_dir, true);

    [Test]
    public void BooksPositionsAndBookmarksOfTheOlderDatabasesAppearInRealm()
    {
        var platform = Mock.Of<IPlatformInfo>(p => p.LegacyDbPath == _dir && p.LegacySynchrobookDbPath == _dir
            && p.GetDeviceIdWithoutPostfix() == "-0a1b2c3d4e5f-60718293a4b5c6d7" && p.DocumentsDir == _dir && p.TempDir == _dir);
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        var container = IoCContainer.Instance;
        LegacyDBModuleConfiguration.ConfigureContainer(container);
        MobileDbModuleConfiguration.ConfigureContainer(container);
        container.RegisterType<IDatabaseMigrator, DatabaseMigrator>();
        container.RegisterConstant(platform);
        container.RegisterConstant(Mock.Of<ILogService>());
        var config = new InMemoryConfiguration(Guid.NewGuid().ToString());
        var realmFactory = RealmFactory.Create(Mock.Of<IRealmConfig>(c => c.RealmConfiguration == config));
        container.RegisterConstant(realmFactory);
        AccountSettings.DefaultCountry = Country.Poland;
        ConfigIniter.InitConfig(realmFactory, platform);

        LegacyDatabases.Write(_dir);

        var result = container.Resolve<IDatabaseMigrator>().MigrateDatabaseToRealm(true, true).Wait();

        Assert.That(result, Is.EqualTo(MigrationResult.Success));
        Assert.That(File.Exists(Path.Combine(_dir, "doc.db3")), Is.False);
        using var realm = Realm.GetInstance(config);
        var book = realm.All<Ralmetra.Mobile.Db.Publications.Models.Publication>().ToList().Single(b => b.RemoteId == 77);
        Assert.That((book.Title, book.Author, book.RemoteId, book.LastAccessPositionValue), Is.EqualTo(("Lalka", "B. Prus", 77L, (long?)5120)));
        Assert.That(book.Bookmarks.Select(b => b.TextStart), Is.EqualTo(new[] { 1200L }));
        var account = realm.All<AppConfig>().Single();
        Assert.That((account.IsUserLoggedIn, account.DeviceIdValue), Is.EqualTo((true, (long?)4711)));
    }
}
