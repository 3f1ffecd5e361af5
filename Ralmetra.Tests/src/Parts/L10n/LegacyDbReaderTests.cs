using Mono.Data.Sqlite;
using Ralmetra.Mobile.LegacyDB;

namespace Ralmetra.Tests.Parts.L10n
{
    public class LegacyDbReaderTests
    {
        [Test]
        public void ReadsBookmarksAndShelfItemsOfAnOlderDocDb()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            var guid = Guid.NewGuid();
            var created = new DateTime(2019, 5, 4, 10, 30, 0);
            using (var conn = new SqliteConnection($"Data Source={path};"))
            {
                conn.Open();
                // Schema as the older version's SqlDocDb creates it.
                new SqliteCommand(@"CREATE TABLE Text_Fragment(id bigint PRIMARY KEY, id_version bigint NOT NULL, name nvarchar(128) DEFAULT NULL,
                    guid varchar(40) NOT NULL UNIQUE, description ntext DEFAULT NULL, version bigint NOT NULL, last_sync_version bigint DEFAULT NULL,
                    text_start bigint NOT NULL, text_length bigint NOT NULL DEFAULT 0, content ntext DEFAULT NULL, is_bookmark bit NOT NULL DEFAULT 1,
                    date_created datetime NOT NULL, sync_to_face bit NOT NULL DEFAULT 1, removed bit NOT NULL DEFAULT 0);
                    CREATE TABLE BookShelf_Version(id_shelf bigint NOT NULL, id_version bigint NOT NULL, assingment_date datetime NULL, PRIMARY KEY(id_shelf, id_version));
                    INSERT INTO BookShelf_Version VALUES (3, 7, NULL);", conn).ExecuteNonQuery();
                var insert = new SqliteCommand("INSERT INTO Text_Fragment(id, id_version, name, guid, version, text_start, date_created) VALUES (1, 7, 'ch 2', @g, 5, 1200, @d)", conn);
                insert.Parameters.Add(new SqliteParameter("@g", guid.ToString()));
                insert.Parameters.Add(new SqliteParameter("@d", created));
                insert.ExecuteNonQuery();
            }

            var db = SqliteService.Instance.OpenDatabase(path);
            var fragment = new TextFragmentReader().Read(db).Single();
            var shelfItem = new BookShelfItemReader().Read(db).Single();
            SqliteService.Instance.CloseDatabase(db);
            File.Delete(path);

            Assert.That((fragment.VersionId, fragment.RemoteId, fragment.TextStart, fragment.IsBookmark, fragment.IsRemoved, fragment.CreatedDate),
                Is.EqualTo((7L, guid, 1200L, true, false, created)));
            Assert.That((shelfItem.ShelfId, shelfItem.VersionId), Is.EqualTo((3L, 7L)));
        }

        [Test]
        public void ReadsBooksAndSyncDatesOfADocDbOlderThanPresentationModes()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            using (var conn = new SqliteConnection($"Data Source={path};"))
            {
                conn.Open();
                // Tables as the older SqlDocDb created them, Version before presentation_mode was added.
                new SqliteCommand(@"CREATE TABLE Document(id bigint PRIMARY KEY, name varchar(128) NOT NULL, author nvarchar(100) NULL, is_imported bit NOT NULL DEFAULT 0);
                    CREATE TABLE Sync_Dates(key varchar(10) NOT NULL PRIMARY KEY, value datetime DEFAULT NULL);
                    INSERT INTO Document VALUES (77, 'Lalka', 'B. Prus', 0);
                    INSERT INTO Sync_Dates VALUES ('shelves', '2019-05-04 10:30:00');
                    CREATE TABLE Version(id INTEGER PRIMARY KEY, size bigint NOT NULL DEFAULT 0, id_document bigint NOT NULL,
                    version_number bigint NOT NULL, file_name varchar(128) UNIQUE NOT NULL, time_spent bigint DEFAULT 0);
                    INSERT INTO Version VALUES (4, 900, 77, 2, 'book.epub', 360);
                    INSERT INTO Version VALUES (5, 0, 0, 1, 'local.epub', 0);", conn).ExecuteNonQuery();
            }

            var db = SqliteService.Instance.OpenDatabase(path);
            var version = new VersionInfoReader().Read(db).Single();
            var document = new DocumentReader().Read(db).Single();
            var syncDates = new SyncDatesReader().Read(db);
            SqliteService.Instance.CloseDatabase(db);
            File.Delete(path);

            Assert.That((version.Id, version.RemoteId, version.FileName, version.TimeSpentSeconds, version.PresentationMode),
                Is.EqualTo((4L, 77L, "book.epub", 360, (Ralmetra.Mobile.Common.Data.PresentationMode?)Ralmetra.Mobile.Common.Data.PresentationMode.FollowAlongText)));
            Assert.That((document.RemoteId, document.Name, document.Author), Is.EqualTo((77L, "Lalka", "B. Prus")));
            Assert.That((syncDates.LastShelvesSync, syncDates.LastTrashSync), Is.EqualTo(((DateTime?)new DateTime(2019, 5, 4, 10, 30, 0), (DateTime?)null)));
        }
    }
}
