using System.IO;
using NUnit.Framework;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Utils.Book;
using Ralmetra.Tests.Parts.Books;

namespace Ralmetra.Tests.Parts.Engine
{
    [TestFixture]
    public class ReaderBookTests
    {
        [Test]
        public void OpensAStoredEncryptedEpubInItsContainer()
        {
            EngineHost.Start();
            var key = EncryptionKey.GenerateRandomEncryptionKey();
            string folder = Docs.createDirectory();
            using (var epub = TestEpub.Create())
                File.WriteAllBytes(Docs.GetContentAbsolutePath(folder, "book.epub"), new EncryptionFacade(key).ProcessEncryption(epub.ToArray()));
            VersionInfo ver = DocObjectsFactory.CreateVersionInfo();
            ver.FileName = folder;
            ver.DrmKey = key;

            using (var container = new EpubContainer(new ReaderBook(ver)))
            {
                Assert.That(container.Structure.Meta.Title, Is.EqualTo("Test Book"));
                Assert.That(container.GetToc(), Has.Length.EqualTo(TestEpub.ChapterTexts.Length));
            }
        }
    }
}
