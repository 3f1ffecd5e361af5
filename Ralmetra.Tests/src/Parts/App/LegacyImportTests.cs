using Microsoft.Maui.Controls;
using Prism.Ioc;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Migrator;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Tests.Parts.Db;
using Ralmetra.ViewModels;
using Ralmetra.Views;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The app's first start where the older version ran, as the Android head starts it: the older
/// version's databases in the app's files folder (the platform's LegacyDbPath) are taken over.
/// </summary>
public class LegacyImportTests
{
    private string _folder;
    private BookServer _server;
    private Ralmetra.App _app;

    /// <summary>The head with its files folder and the migrator DroidPlatformModuleConfiguration registers.</summary>
    private class AndroidHead : AppStartTests.AndroidHead
    {
        private readonly string _files;

        public AndroidHead(string files) => _files = files;

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid && p.DocumentsDir == _files && p.TempDir == _files
                && p.LegacyDbPath == _files && p.LegacySynchrobookDbPath == _files && p.GetDeviceIdWithoutPostfix() == "Android||Android 2.2+||Pixel:7||PHONE"));
            container.RegisterType<IDatabaseMigrator, DatabaseMigrator>();
        }
    }

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("legacy-import").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _app = AppStartTests.Start(_server, new AndroidHead(_folder));
    }

    [TearDown]
    public void TearDown() => AppStartTests.Stop(_server, _folder);

    private Page Shown => ((NavigationPage)_app.GetWindow(_app).Page).CurrentPage;

    private static ISettingsReader Settings => IoCContainer.Instance.Resolve<ISettingsReader>();

    [Test]
    public void TheOlderVersionsUser_IsSignedInAtTheFirstStart_WithItsBooksPositionsBookmarksAndReaderSettings()
    {
        LegacyDatabases.Write(_folder);

        _app.NavigateToInitialPage();

        Assert.IsInstanceOf<MainView>(Shown);
        Assert.IsFalse(File.Exists(Path.Combine(_folder, "conf.db3")));
        Assert.AreEqual("jan", Settings.GetSettings(config => config.UserName.ValueOr(string.Empty)));
        IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm =>
        {
            var books = realm.All<Mobile.Db.Publications.Models.Publication>().ToList();
            CollectionAssert.AreEquivalent(new[] { ("Lalka", (long?)5120), ("Potop", 300), ("Wesele", 12000) }, books.Select(b => (b.Title, b.LastAccessPositionValue)));
            CollectionAssert.AreEquivalent(new[] { 1200L, 11000L }, books.SelectMany(b => b.Bookmarks).Select(b => b.TextStart));
        });
        Assert.IsFalse(Settings.GetSettings((IReaderSettings reader) => reader.ChangePagesByVolumeControls));
        Assert.AreEqual(ChapterLeftDisplayMode.BookPercentsCount, Settings.GetSettings((IReaderSettings reader) => reader.ChapterLeftDisplayMode));
    }

    /// <summary>An audiobook of the older version synced with one of its ebooks (its linked_ebook_ver_id) stays that ebook's synchrobook.</summary>
    [Test]
    public void TheOlderVersionsSynchrobook_IsLinkedToItsEbook_AfterTheFirstStart()
    {
        LegacyDatabases.Write(_folder);
        using (var conn = new Mono.Data.Sqlite.SqliteConnection($"Data Source={Path.Combine(_folder, "doc.db3")};"))
        {
            conn.Open();
            var cmd = new Mono.Data.Sqlite.SqliteCommand(@"ALTER TABLE Version ADD COLUMN linked_ebook_ver_id bigint NULL;
                INSERT INTO Document(id, name, author, id_category) VALUES (80, 'Lalka', 'B. Prus', 3);
                INSERT INTO Version(id, size, id_document, version_number, download_date, publish_date, file_name, content_type, linked_ebook_ver_id)
                VALUES (7, 600, 80, 1, @t, @t, 'lalka-audio', 4, 4);", conn);
            cmd.Parameters.Add(new Mono.Data.Sqlite.SqliteParameter("@t", LegacyDatabases.Stamp));
            cmd.ExecuteNonQuery();
        }

        _app.NavigateToInitialPage();

        IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm => Assert.AreEqual((long?)80,
            realm.All<Mobile.Db.Publications.Models.Publication>().ToList().Single(b => b.RemoteId == 77).LinkedAudiobookValue?.RemoteId));
    }

    [Test]
    public void OlderDatabasesThatCannotBeRead_TheAppStartsAsAFreshInstall()
    {
        File.WriteAllText(Path.Combine(_folder, "conf.db3"), "not a database, not a database, not a database, not a database, not a database");
        File.WriteAllBytes(Path.Combine(_folder, "doc.db3"), Array.Empty<byte>());

        _app.NavigateToInitialPage();

        Assert.IsInstanceOf<WelcomeView>(Shown);
        Assert.IsTrue(((IWelcomeViewModel)Shown.BindingContext).ShowOnBoarding);
        Assert.IsFalse(Settings.GetSettings(config => config.IsUserLoggedIn));
    }
}
