using System.IO.Compression;
using Daltevan.Storage.Zip;
using Ralmetra.Core.Epub;

namespace Ralmetra.Tests.Parts.Books
{
    [TestFixture]
    public class EpubStructureTests
    {
        [Test]
        public void Open_WrittenEpub_ReturnsSpineTocAndMetadata()
        {
            using var zip = new ZipStorage(new ZipArchive(TestEpub.Create()), true, true);
            var epub = new EpubStructure(zip);

            Assert.That(epub.GetSpine().Select(s => s.ArchivePath), Is.EqualTo(new[] { "OEBPS/c0.xhtml", "OEBPS/c1.xhtml", "OEBPS/c2.xhtml" }));
            Assert.That(epub.GetNcx().Select(t => t.Text + "=" + t.Content.Id), Is.EqualTo(new[] { "Chapter 1=c0", "Chapter 2=c1", "Chapter 3=c2" }));
            Assert.That(epub.Meta.Title, Is.EqualTo("Test Book"));
            Assert.That(epub.Meta.Author, Is.EqualTo("Ann Author"));
            Assert.That(epub.Meta.Language, Is.EqualTo("en"));
            Assert.That(epub.Meta.GetUniqueId(), Is.EqualTo("urn:test:1"));
        }

        [Test]
        public void Open_SpineNamesMissingToc_Throws()
        {
            var ms = TestEpub.Create();
            using (var a = new ZipArchive(ms, ZipArchiveMode.Update, true)) a.GetEntry("OEBPS/toc.ncx").Delete();
            ms.Position = 0;
            using var zip = new ZipStorage(new ZipArchive(ms), true, true);

            Assert.Throws<EpubStructureException>(() => new EpubStructure(zip));
        }

        [Test]
        public void Open_NestedToc_GrandchildIsDepthThree()
        {
            var ms = TestEpub.Create();
            using (var a = new ZipArchive(ms, ZipArchiveMode.Update, true))
            {
                a.GetEntry("OEBPS/toc.ncx").Delete();
                using var w = new StreamWriter(a.CreateEntry("OEBPS/toc.ncx").Open());
                w.Write("<?xml version=\"1.0\"?><ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\"><navMap>" +
                    "<navPoint id=\"n0\" playOrder=\"1\"><navLabel><text>Part</text></navLabel><content src=\"c0.xhtml\"/>" +
                    "<navPoint id=\"n1\" playOrder=\"2\"><navLabel><text>Chapter</text></navLabel><content src=\"c1.xhtml\"/>" +
                    "<navPoint id=\"n2\" playOrder=\"3\"><navLabel><text>Section</text></navLabel><content src=\"c2.xhtml\"/></navPoint></navPoint></navPoint></navMap></ncx>");
            }
            ms.Position = 0;
            using var zip = new ZipStorage(new ZipArchive(ms), true, true);

            var section = new EpubStructure(zip).GetNcx()[0].Children[0].Children[0];

            Assert.That(section.Depth, Is.EqualTo(3));
        }
    }
}
