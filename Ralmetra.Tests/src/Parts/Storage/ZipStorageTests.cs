using System.IO.Compression;
using System.Text;
using Daltevan.Storage;
using Daltevan.Storage.Zip;
using Daltevan.Storage.Zip.Configuration;

namespace Ralmetra.Tests.Parts.Storage
{
    [TestFixture]
    public class ZipStorageTests
    {
        private static ZipArchive Epub(ZipArchiveMode mode = ZipArchiveMode.Read)
        {
            var bytes = new MemoryStream();
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
            {
                foreach (var (name, text) in new[] { ("mimetype", "application/epub+zip"), ("OEBPS/ch1.html", "<p>Lalka</p>") })
                {
                    using var w = new StreamWriter(zip.CreateEntry(name).Open());
                    w.Write(text);
                }
            }
            bytes.Position = 0;
            return new ZipArchive(bytes, mode);
        }

        [Test]
        public void ReadOnlyStorage_ReadsFileOutOfTheZip()
        {
            using IStorageProvider storage = new ZipStorage(Epub(), true, true);

            IStorageFile file = storage.GetFile("OEBPS/ch1.html");
            using var reader = new StreamReader(file.OpenRead());

            Assert.That(reader.ReadToEnd(), Is.EqualTo("<p>Lalka</p>"));
            Assert.That(file.Size, Is.EqualTo(12));
            Assert.That(file.Extension, Is.EqualTo("html"));
            Assert.That(storage.FileExists("OEBPS/ch2.html"), Is.False);
            Assert.That(storage.ListFiles("").Select(f => f.Path), Is.EqualTo(new[] { "mimetype" }));
        }

        [Test]
        public void ReadWriteStorage_ReadsAnEntryTwice_AndAfterAWrite()
        {
            using IStorageProvider storage = new ZipStorage(Epub(ZipArchiveMode.Update), true);
            IStorageFile file = storage.GetFile("OEBPS/ch1.html");
            string Read()
            {
                using var reader = new StreamReader(file.OpenRead());
                return reader.ReadToEnd();
            }

            Assert.That(Read(), Is.EqualTo("<p>Lalka</p>"));
            Assert.That(Read(), Is.EqualTo("<p>Lalka</p>"));
            using (var writer = new StreamWriter(file.OpenWrite()))
                writer.Write("<p>Potop!</p>");
            Assert.That(Read(), Is.EqualTo("<p>Potop!</p>"));
            Assert.That(file.Size, Is.EqualTo(13));
        }

        [Test]
        public void CreateFile_OverAnEntry_WritesItsContentAnew()
        {
            using IStorageProvider storage = new ZipStorage(Epub(ZipArchiveMode.Update), true);

            using (var writer = new StreamWriter(storage.GetFile("OEBPS/ch1.html").CreateFile()))
                writer.Write("<p>Ok</p>");

            IStorageFile file = storage.GetFile("OEBPS/ch1.html");
            using var reader = new StreamReader(file.OpenRead());
            Assert.That(reader.ReadToEnd(), Is.EqualTo("<p>Ok</p>"));
            Assert.That(file.Size, Is.EqualTo(9));
        }

        [Test]
        public void OpenWrite_CutShorter_ReportsTheNewSize()
        {
            using IStorageProvider storage = new ZipStorage(Epub(ZipArchiveMode.Update), true);

            using (var stream = storage.GetFile("OEBPS/ch1.html").OpenWrite())
            {
                stream.SetLength(0);
                stream.Write(Encoding.UTF8.GetBytes("<p>Ok</p>"));
            }

            Assert.That(storage.GetFile("OEBPS/ch1.html").Size, Is.EqualTo(9));
        }

        [Test]
        public void Directory_KnownOnlyFromFilePaths_ResolvesPathsBelowIt()
        {
            using IStorageProvider storage = new ZipStorage(Epub(), true, true);

            IStorageDirectory dir = storage.GetDirectory("OEBPS");

            Assert.That(dir.Name, Is.EqualTo("OEBPS"));
            Assert.That(dir.GetFile("ch1.html").Path, Is.EqualTo("OEBPS/ch1.html"));
        }

        [Test]
        public void DeleteDirectory_KeepsASiblingWhoseNameStartsTheSame()
        {
            using IStorageProvider storage = new ZipStorage(Epub(ZipArchiveMode.Update), true);
            storage.SaveStream("OEBPS2/ch2.html", new MemoryStream(Encoding.UTF8.GetBytes("<p>Potop</p>")));

            storage.DeleteDirectory("OEBPS");

            Assert.That(storage.FileExists("OEBPS/ch1.html"), Is.False);
            Assert.That(storage.FileExists("OEBPS2/ch2.html"), Is.True);
        }

        [Test]
        public void DirectorySize_LeavesOutASiblingWhoseNameStartsTheSame()
        {
            using IStorageProvider storage = new ZipStorage(Epub(ZipArchiveMode.Update), true);
            storage.SaveStream("OEBPS2/ch2.html", new MemoryStream(Encoding.UTF8.GetBytes("<p>Potop!</p>")));

            Assert.That(storage.GetDirectory("OEBPS").Size, Is.EqualTo(12));
        }

        [Test]
        public void DirectoryTime_LeavesOutASiblingWhoseNameStartsTheSame()
        {
            var zip = Epub(ZipArchiveMode.Update);
            zip.GetEntry("OEBPS/ch1.html").LastWriteTime = new DateTimeOffset(2020, 5, 1, 12, 0, 0, TimeSpan.Zero);
            using IStorageProvider storage = new ZipStorage(zip, true);
            storage.SaveStream("OEBPS2/ch2.html", new MemoryStream(Encoding.UTF8.GetBytes("<p>Potop!</p>")));

            IStorageDirectory dir = storage.ListDirectories("").Single(d => d.Name == "OEBPS");

            Assert.That(dir.LastUpdated, Is.EqualTo(new DateTimeOffset(2020, 5, 1, 12, 0, 0, TimeSpan.Zero)));
        }

        [Test]
        public void RenameDirectory_MovesItsFilesUnderTheNewName()
        {
            using IStorageProvider storage = new ZipStorage(Epub(ZipArchiveMode.Update), true);
            storage.CreateDirectory("Text");
            storage.SaveStream("Text/ch2.html", new MemoryStream(Encoding.UTF8.GetBytes("<p>Potop</p>")));

            IStorageDirectory dir = storage.RenameDirectory("Text", "Chapters");

            Assert.That(dir.Path, Is.EqualTo("Chapters"));
            Assert.That(storage.FileExists("Chapters/ch2.html"), Is.True);
            Assert.That(storage.DirectoryExists("Text"), Is.False);
        }

        [Test]
        public void CopyTo_AnExistingFileOfTheSameZip_ReplacesItsContent()
        {
            using IStorageProvider storage = new ZipStorage(Epub(ZipArchiveMode.Update), true);
            IStorageFile target = storage.SaveStream("OEBPS/ch2.html", new MemoryStream(Encoding.UTF8.GetBytes("<p>Potop</p>")));

            storage.GetFile("OEBPS/ch1.html").CopyTo(target);

            using var reader = new StreamReader(storage.GetFile("OEBPS/ch2.html").OpenRead());
            Assert.That(reader.ReadToEnd(), Is.EqualTo("<p>Lalka</p>"));
            Assert.That(target.Size, Is.EqualTo(12));
        }

        [Test]
        public void StorageFromSettings_WritesIntoTheZip_UnlessReadOnly()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("zip").FullName, "books.zip");
            ZipFile.Open(path, ZipArchiveMode.Create).Dispose();

            using (var storage = ZippedFileSystem.Create(new Dictionary<string, string>(), "books", path).Provider)
                storage.SaveStream("OEBPS/ch2.html", new MemoryStream(Encoding.UTF8.GetBytes("<p>Potop</p>")));

            using (var storage = ZippedFileSystem.Create(new Dictionary<string, string>(), "books", path, true).Provider)
            {
                using var reader = new StreamReader(storage.GetFile("OEBPS/ch2.html").OpenRead());
                Assert.That(reader.ReadToEnd(), Is.EqualTo("<p>Potop</p>"));
                Assert.Throws<InvalidOperationException>(() => storage.CreateFile("OEBPS/ch3.html"));
            }
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }
}
