using Ralmetra.Core.MobiSlim;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Storage;
using Ralmetra.Kindle.FileSystem;
using Ralmetra.Tests.Parts.Mobi;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class BookStorageTests
    {
        [Test]
        public async Task StoredBook_GetsLicenceOfOwnedIdsOnly_AndAnExpiredLicenceDeletesIt()
        {
            var root = Directory.CreateTempSubdirectory("cache").FullName;
            IBooksStorage storage = new BookStorage(root);
            var kindle = new KindleDevice { Serial = "B00E-1234 567890AB" };
            await storage.StoreBookContentAsync(12345, kindle, new MemoryStream(MobiBooks.RalmetraBook()), false);
            var end = new DateTime(2031, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            await storage.UpdateBookLicensesAsync(kindle, new long[] { 1 }, end);
            using (var book = await storage.OpenBookAsync(12345, kindle))
                Assert.That((await SlimMobiFile.LoadAsync(book)).PrimaryHeader.EndLicenseDate, Is.Not.EqualTo(end));
            await storage.UpdateBookLicensesAsync(kindle, new long[] { 12345 }, end);
            using (var book = await storage.OpenBookAsync(12345, kindle))
                Assert.That((await SlimMobiFile.LoadAsync(book)).PrimaryHeader.EndLicenseDate, Is.EqualTo(end));

            await storage.UpdateBookLicensesAsync(kindle, new long[] { 12345 }, DateTime.Now.AddDays(-1));
            Assert.That(storage.ContentIsStored(12345, kindle), Is.Null);
            Directory.Delete(root, true);
        }

        [Test]
        public async Task InterruptedDownload_ResumesAfterTheStoredBytes()
        {
            var root = Directory.CreateTempSubdirectory("cache").FullName;
            IBooksStorage storage = new BookStorage(root);
            var kindle = new KindleDevice { Serial = "B00E1234567890AB" };
            byte[] content = MobiBooks.RalmetraBook();
            await storage.StoreBookContentAsync(12345, kindle, new MemoryStream(content, 0, content.Length / 2), false);

            await storage.StoreBookContentAsync(12345, kindle, new MemoryStream(content), false);

            using (var book = await storage.OpenBookAsync(12345, kindle))
            using (var stored = new MemoryStream())
            {
                await book.CopyToAsync(stored);
                Assert.That(stored.ToArray(), Is.EqualTo(content));
            }
            Directory.Delete(root, true);
        }

        [Test]
        public async Task Clearing_KeepsTheDatabaseAndTheLogs()
        {
            var root = Directory.CreateTempSubdirectory("cache").FullName;
            IBooksStorage storage = new BookStorage(root);
            await storage.StoreBookContentAsync(12345, new KindleDevice { Serial = "B00E1234567890AB" }, new MemoryStream(MobiBooks.RalmetraBook()), false);
            File.WriteAllText(storage.GetAbsolutePath("db.json"), "{}");
            Directory.CreateDirectory(storage.GetAbsolutePath("logs"));
            File.WriteAllText(storage.GetAbsolutePath("logs/ralmetra-kindle.log"), "started");

            await storage.ClearAsync();

            Assert.That(Directory.EnumerateFileSystemEntries(root).Select(Path.GetFileName), Is.EquivalentTo(new[] { "db.json", "logs" }));
            Assert.That(File.ReadAllText(storage.GetAbsolutePath("logs/ralmetra-kindle.log")), Is.EqualTo("started"));
            Directory.Delete(root, true);
        }
    }
}
