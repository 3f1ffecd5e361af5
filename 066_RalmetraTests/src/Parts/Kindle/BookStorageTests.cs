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
    }
}
