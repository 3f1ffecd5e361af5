using Ralmetra.Core.Documents;

namespace Ralmetra.Tests.Parts.Books
{
    [TestFixture]
    public class EpubDocumentTests
    {
        [Test]
        public void OpenEpub_WrittenEpub_ReadsSpineAndNcxThroughTheOldModel()
        {
            var zip = new ZipContainer(TestEpub.Create());

            using var doc = EpubDocument.OpenEpub(zip, zip.OpenInnerFile, p => zip.ZipFile[p].UncompressedSize);

            Assert.That(doc.Spine.Items.Select(i => i.Filename), Is.EqualTo(new[] { "OEBPS/c0.xhtml", "OEBPS/c1.xhtml", "OEBPS/c2.xhtml" }));
            Assert.That(doc.getFlattenedNcx().Select(n => n.navLabel.label), Is.EqualTo(new[] { "Chapter 1", "Chapter 2", "Chapter 3" }));
        }

        [Test]
        public void EpubContainer_UnpackedFolder_ReadsTheSpineWithItsSizes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "unpacked-" + Guid.NewGuid().ToString("N"));
            System.IO.Compression.ZipFile.ExtractToDirectory(TestEpub.Create(), folder);

            using var doc = new EpubContainer(folder);

            Assert.That(doc.Spine.Items.Select(i => i.Size), Is.EqualTo(Enumerable.Range(0, 3).Select(i => (long)TestEpub.Chapter(i).Length)));
        }
    }
}
