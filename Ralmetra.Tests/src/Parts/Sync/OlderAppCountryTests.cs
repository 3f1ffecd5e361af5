using Mono.Data.Sqlite;
using Optional;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.Tests.Parts.Sync;

[TestFixture]
public class OlderAppCountryTests
{
    private string _dir;

    [SetUp]
    public void SetUp() => Directory.CreateDirectory(_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));

    [TearDown]
    public void TearDown() => Directory.Delete(_dir, true);

    /// <summary>
    /// As the Android head's country service: the country comes from the older app's conf.db3 in a folder.
    /// </summary>
    private sealed class FolderCountryService : CountryService
    {
        private readonly string _folder;

        public FolderCountryService(string folder) => _folder = folder;

        protected override Option<Country> GetExistingCountry() => CountryFromLegacyDb(_folder);

        protected override string IsoLanguageCode => "xx";
    }

    [Test]
    public void FirstStart_TakesTheCountryTheOlderAppStored_InsteadOfAskingForOne()
    {
        using (var conn = new SqliteConnection($"Data Source={Path.Combine(_dir, "conf.db3")};"))
        {
            conn.Open();
            new SqliteCommand("CREATE TABLE Config(username varchar(255) NOT NULL, country varchar(5) DEFAULT NULL); INSERT INTO Config(username, country) VALUES ('', 'DE');", conn)
                .ExecuteNonQuery();
        }

        var noDatabaseYet = Mock.Of<IDatabasePathProvider>(p => p.DatabaseExists(false) == false);

        Assert.IsFalse(new FolderCountryService(_dir).ShouldChooseCountry(noDatabaseYet));
        Assert.That(AccountSettings.DefaultCountry, Is.EqualTo(Country.Germany));
        Assert.IsTrue(new FolderCountryService(Path.Combine(_dir, "none")).ShouldChooseCountry(noDatabaseYet));
    }
}
