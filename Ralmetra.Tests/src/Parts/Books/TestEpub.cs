using System.IO.Compression;
using System.Text;

namespace Ralmetra.Tests.Parts.Books
{
    /// <summary>Writes a small EPUB 2 (three chapters, an NCX table of contents, optionally a cover image; its title "Test Book" unless given) into memory.</summary>
    internal static class TestEpub
    {
        public static readonly string[] ChapterTexts =
        {
            "The first chapter begins here.",
            "A lighthouse stands and waits.",
            "The end of the story.",
        };

        public static string Chapter(int i) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>c" + i +
            "</title></head><body><p>" + ChapterTexts[i] + "</p></body></html>";

        public static MemoryStream Create(byte[] cover = null, string title = "Test Book")
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                Add(zip, "mimetype", "application/epub+zip");
                Add(zip, "META-INF/container.xml", "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>");
                var manifest = new StringBuilder("<item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/>");
                if (cover != null)
                {
                    manifest.Append("<item id=\"cover\" href=\"cover.jpg\" media-type=\"image/jpeg\"/>");
                    using (var s = zip.CreateEntry("OEBPS/cover.jpg").Open()) s.Write(cover, 0, cover.Length);
                }
                var spine = new StringBuilder();
                var nav = new StringBuilder();
                for (int i = 0; i < ChapterTexts.Length; i++)
                {
                    manifest.Append($"<item id=\"c{i}\" href=\"c{i}.xhtml\" media-type=\"application/xhtml+xml\"/>");
                    spine.Append($"<itemref idref=\"c{i}\"/>");
                    nav.Append($"<navPoint id=\"n{i}\" playOrder=\"{i + 1}\"><navLabel><text>Chapter {i + 1}</text></navLabel><content src=\"c{i}.xhtml\"/></navPoint>");
                    Add(zip, $"OEBPS/c{i}.xhtml", Chapter(i));
                }
                Add(zip, "OEBPS/content.opf", "<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\" unique-identifier=\"id\">" +
                    $"<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:opf=\"http://www.idpf.org/2007/opf\"><dc:title>{title}</dc:title>" +
                    "<dc:creator opf:role=\"aut\">Ann Author</dc:creator><dc:language>en</dc:language><dc:identifier id=\"id\">urn:test:1</dc:identifier></metadata>" +
                    $"<manifest>{manifest}</manifest><spine toc=\"ncx\">{spine}</spine></package>");
                Add(zip, "OEBPS/toc.ncx", $"<?xml version=\"1.0\"?><ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\"><navMap>{nav}</navMap></ncx>");
            }
            ms.Position = 0;
            return ms;
        }

        private static void Add(ZipArchive zip, string path, string text)
        {
            using (var w = new StreamWriter(zip.CreateEntry(path).Open(), new UTF8Encoding(false)))
            {
                w.Write(text);
            }
        }
    }
}
