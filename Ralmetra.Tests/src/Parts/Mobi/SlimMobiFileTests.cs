using System.Text;
using Ralmetra.Core.MobiSlim;
using Ralmetra.Core.MobiSlim.Exceptions;
using static Ralmetra.Tests.Parts.Mobi.MobiBooks;

namespace Ralmetra.Tests.Parts.Mobi
{
    [TestFixture]
    public class SlimMobiFileTests
    {
        [Test]
        public void Load_JointFile_ReadsTitleAuthorIdsWatermarkLicenseAndKf8Header()
        {
            var file = SlimMobiFile.Load(new MemoryStream(RalmetraBook()));

            Assert.That(file.Title, Is.EqualTo("Lalka"));
            Assert.That(file.PrimaryHeader.ReadTitle(), Is.EqualTo("Lalka – tom I"));
            Assert.That(file.PrimaryHeader.ReadAuthor(), Is.EqualTo("Bolesław Prus"));
            Assert.That(file.PrimaryHeader.RalmetraBookId, Is.EqualTo(12345));
            Assert.That(file.PrimaryHeader.HasRalmetraWmTag, Is.True);
            Assert.That(file.PrimaryHeader.EndLicenseDate, Is.EqualTo(LicenseEnd));
            Assert.That(file.PrimaryHeader.Version, Is.EqualTo(6));
            Assert.That(file.PrimaryHeader.UncompressedTextLength, Is.EqualTo(1000));
            Assert.That(file.SecondaryHeader.Version, Is.EqualTo(8));
            Assert.That(file.SecondaryHeader.UncompressedTextLength, Is.EqualTo(2000));
        }

        [Test]
        public void Load_BookOfOtherStore_HasNoIdWatermarkLicenseOrKf8Header()
        {
            var file = SlimMobiFile.Load(new MemoryStream(MobiBooks.Pdb("Other", Record0(6, 10, "Other", (113, Ascii("B00ABC"))))));

            Assert.That(file.PrimaryHeader.RalmetraBookId, Is.Null);
            Assert.That(file.PrimaryHeader.HasRalmetraWmTag, Is.False);
            Assert.That(file.PrimaryHeader.EndLicenseDate, Is.Null);
            Assert.That(file.SecondaryHeader, Is.Null);
        }

        [Test]
        public async Task UpdateLicenseEndAsync_RewritesBothHeadersInTheStream()
        {
            var stream = new MemoryStream(RalmetraBook());
            var newEnd = LicenseEnd.AddDays(30);

            await (await SlimMobiFile.LoadAsync(stream)).UpdateLicenseEndAsync(newEnd);

            var reloaded = SlimMobiFile.Load(new MemoryStream(stream.ToArray()));
            Assert.That(reloaded.PrimaryHeader.EndLicenseDate, Is.EqualTo(newEnd));
            Assert.That(reloaded.SecondaryHeader.EndLicenseDate, Is.EqualTo(newEnd));
            Assert.That(stream.Length, Is.EqualTo(RalmetraBook().Length));
        }

        [Test]
        public void UpdateLicenseEnd_WithoutLicenseRecord_Throws()
        {
            var file = SlimMobiFile.Load(new MemoryStream(MobiBooks.Pdb("Other", Record0(6, 10, "Other"))));

            Assert.Throws<SlimMobiException>(() => file.UpdateLicenseEnd(LicenseEnd));
        }

        [Test]
        public void Load_PalmDatabaseThatIsNoMobiBook_Throws()
        {
            byte[] bytes = MobiBooks.Pdb("Doc", Record0(6, 10, "Doc"));
            Encoding.ASCII.GetBytes("TEXtREAd").CopyTo(bytes, 60);

            Assert.Throws<SlimMobiException>(() => SlimMobiFile.Load(new MemoryStream(bytes)));
        }
    }
}
