using System;
using System.IO;
using NUnit.Framework;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.SearchExtension.UserItems;
using Ralmetra.Reader.Db.Sql;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Tests.Parts.Engine
{
    [TestFixture]
    public class SqlDocDbTests
    {
        [Test]
        public void CreatesItsTablesAndStoresADocumentWithItsBookmark()
        {
            string dir = EngineHost.Start();
            Assert.That(SqlDocDb.Instance, Is.Not.Null);
            Assert.That(File.Exists(Path.Combine(dir, SqlDocDb.DOC_PATH)), Is.True);

            DocumentInfo doc = DocObjectsFactory.CreateDocumentInfo(4242);
            doc.Name = "Pan Tadeusz";
            doc.Author = "A. Mickiewicz";
            doc.Category = CategoryInfo.Book;
            VersionInfo ver = DocObjectsFactory.CreateVersionInfo();
            ver.Version = 3;
            ver.FileName = "pan-tadeusz.epub";
            ver.DownloadDate = ver.PublishDate = new DateTime(2020, 1, 2);
            doc.addVersion(ver);
            doc.save();

            string guid = Guid.NewGuid().ToString();
            IBookmark bookmark = UserItemFactory.CreateBookmark(ver, guid);
            bookmark.Name = "Inwokacja";
            bookmark.TextStart = 120;
            bookmark.save();

            DocumentInfo read = DocumentInfo.getById(4242);
            Assert.That(read.Name, Is.EqualTo("Pan Tadeusz"));
            Assert.That(read.LatestVersion.FileName, Is.EqualTo("pan-tadeusz.epub"));
            IBookmark stored = UserItemFactory.Bookmarks.getByGuid(guid);
            Assert.That(stored.Name, Is.EqualTo("Inwokacja"));
            Assert.That(stored.TextStart, Is.EqualTo(120));
            Assert.That(stored.DocVersionId, Is.EqualTo(ver.Id));
        }

        [Test]
        public void FindsABookmarkByItsName()
        {
            EngineHost.Start();
            VersionInfo ver = SaveVersion(4244, "szukanie.epub");
            string guid = Guid.NewGuid().ToString();
            IBookmark bookmark = UserItemFactory.CreateBookmark(ver, guid);
            bookmark.Name = "Zakladka 4244";
            bookmark.save();

            var found = UserItemSearch.search(new UserItemSearchArgument { Type = UserItemType.BOOKMARK, Pattern = "Zakladka 4244" });

            Assert.That(found, Has.Count.EqualTo(1));
            Assert.That(((IBookmark)found[0]).Guid, Is.EqualTo(guid));
        }

        [Test]
        public void ASyncedBookmarkIsReadBackUnedited()
        {
            EngineHost.Start();
            VersionInfo ver = SaveVersion(4245, "synchronizacja.epub");
            string guid = Guid.NewGuid().ToString();
            IBookmark bookmark = UserItemFactory.CreateBookmark(ver, guid);
            bookmark.Name = "Po synchronizacji";
            bookmark.setUpToDate(DateTime.Now.AddMinutes(-1));
            bookmark.save();

            Assert.That(UserItemFactory.Bookmarks.getByGuid(guid).IsEdited, Is.False);
        }

        [Test]
        public void ClearingAShelfButItsManuals_KeepsTheManualsLinkInTheDatabase()
        {
            EngineHost.Start();
            VersionInfo manual = SaveVersion(4246, "manual-pl");
            VersionInfo book = SaveVersion(4247, "polka.epub");
            IBookShelf shelf = UserItemFactory.Bookshelves.create("Polka 4246");
            shelf.addDocument(manual);
            shelf.addDocument(book);
            shelf.save();
            DocumentCache.FinishUpdater(true);

            shelf.clear(true);
            DocumentCache.FinishUpdater(true);

            Assert.That(UserItemFactory.Bookshelves.GetAllDocumentIdsInCollection(shelf.Id), Is.EqualTo(new[] { manual.Id }));
        }

        [Test]
        public void ANewDatabaseWhoseTablesCannotBeCreated_IsNotOpened()
        {
            string path = Path.Combine(EngineHost.Start(), "schema-" + Guid.NewGuid().ToString("N") + ".db3");

            Assert.That(() => new TablesFailDb(path), Throws.Exception);
        }

        /// <summary>A database whose schema cannot be written (the disk is full).</summary>
        private class TablesFailDb : SqlDatabase
        {
            public TablesFailDb(string path) : base(path) { }
            protected override void createDb() { throw new IOException("disk full"); }
            protected override void fillDb() { }
            protected override void clearDb() { }
            protected override bool checkFirstRun() { return true; }
        }

        private static VersionInfo SaveVersion(long docId, string fileName)
        {
            DocumentInfo doc = DocObjectsFactory.CreateDocumentInfo(docId);
            doc.Name = fileName;
            doc.Category = CategoryInfo.Book;
            VersionInfo ver = DocObjectsFactory.CreateVersionInfo();
            ver.Version = 1;
            ver.FileName = fileName;
            ver.DownloadDate = ver.PublishDate = new DateTime(2020, 1, 2);
            doc.addVersion(ver);
            doc.save();
            return ver;
        }
    }
}
