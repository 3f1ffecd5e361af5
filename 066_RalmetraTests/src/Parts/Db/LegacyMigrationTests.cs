using System.Reactive.Linq;
using Mono.Data.Sqlite;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Core.Utils.Encryption;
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

    private void Create(string file, string sql, params (string Name, object Value)[] values)
    {
        using var conn = new SqliteConnection($"Data Source={Path.Combine(_dir, file)};");
        conn.Open();
        var cmd = new SqliteCommand(sql, conn);
        foreach (var (name, value) in values) cmd.Parameters.Add(new SqliteParameter(name, value));
        cmd.ExecuteNonQuery();
    }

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

        // conf.db3 of a signed-in user: the older version's Config table, its password and device id encrypted as 059 reads them.
        EncryptionTools.Init("jan", null);
        var key = EncryptionTools.ComponentOne;
        Create("conf.db3", @"CREATE TABLE  Config(document_folder varchar(255) NOT NULL, last_sync datetime DEFAULT NULL, server_address varchar(255) NOT NULL,
            server_core_port int NOT NULL DEFAULT 8000, username varchar(255) NOT NULL, password varbinary(255) DEFAULT NULL, vendor_id varchar(255) DEFAULT NULL,
            temp_folder varchar(255) NOT NULL, device_id varbinary(32) DEFAULT NULL, lan_locale varchar(5) NOT NULL default 'pl', last_run datetime default null,
            userdomain varchar(255) NULL, ralmetra_login varchar(255) NULL, new_words_read int not null default 0, country varchar(5) DEFAULT NULL, user_brand varchar(255) NULL);
            INSERT INTO Config(document_folder, server_address, username, password, temp_folder, device_id) VALUES ('docs', '127.0.0.1', 'jan', @p, 'tmp', @d);",
            ("@p", EncryptingStream.EncryptString("secret", key, key)), ("@d", EncryptingStream.EncryptString("4711", EncryptionTools.ComponentTwo, key)));
        // doc.db3 with one book read to position 5120 and one bookmark in it (tables as the older SqlDocDb created them).
        Create("doc.db3", @"CREATE TABLE  Document(id bigint PRIMARY KEY, name varchar(128) NOT NULL, author nvarchar(100) NULL, id_category bigint NOT NULL, is_imported bit NOT NULL DEFAULT 0);
            CREATE TABLE  Version(id INTEGER PRIMARY KEY, size bigint NOT NULL DEFAULT 0, id_document bigint NOT NULL, version_number bigint NOT NULL, download_date datetime NOT NULL,
            publish_date datetime NOT NULL, file_name varchar(128) UNIQUE NOT NULL, last_access_pos int NULL, content_type int NOT NULL DEFAULT 1, last_position_sync datetime null);
            CREATE TABLE Text_Fragment(id bigint PRIMARY KEY, id_version bigint NOT NULL, name nvarchar(128) DEFAULT NULL, guid varchar(40) NOT NULL UNIQUE, version bigint NOT NULL,
            last_sync_version bigint DEFAULT NULL, text_start bigint NOT NULL, text_length bigint NOT NULL DEFAULT 0, content ntext DEFAULT NULL, is_bookmark bit NOT NULL DEFAULT 1,
            date_created datetime NOT NULL, removed bit NOT NULL DEFAULT 0);
            INSERT INTO Document(id, name, author, id_category) VALUES (77, 'Lalka', 'B. Prus', 3);
            INSERT INTO Version(id, size, id_document, version_number, download_date, publish_date, file_name, last_access_pos) VALUES (4, 900, 77, 2, @t, @t, 'lalka.epub', 5120);
            INSERT INTO Text_Fragment(id, id_version, name, guid, version, text_start, date_created) VALUES (1, 4, 'ch 2', @g, 5, 1200, @t);",
            ("@t", new DateTime(2019, 5, 4, 10, 30, 0)), ("@g", Guid.NewGuid().ToString()));

        var result = container.Resolve<IDatabaseMigrator>().MigrateDatabaseToRealm(true, true).Wait();

        Assert.That(result, Is.EqualTo(MigrationResult.Success));
        Assert.That(File.Exists(Path.Combine(_dir, "doc.db3")), Is.False);
        using var realm = Realm.GetInstance(config);
        var book = realm.All<Ralmetra.Mobile.Db.Publications.Models.Publication>().Single();
        Assert.That((book.Title, book.Author, book.RemoteId, book.LastAccessPositionValue), Is.EqualTo(("Lalka", "B. Prus", 77L, (long?)5120)));
        Assert.That(book.Bookmarks.Select(b => b.TextStart), Is.EqualTo(new[] { 1200L }));
        var account = realm.All<AppConfig>().Single();
        Assert.That((account.IsUserLoggedIn, account.DeviceIdValue), Is.EqualTo((true, (long?)4711)));
    }
}
