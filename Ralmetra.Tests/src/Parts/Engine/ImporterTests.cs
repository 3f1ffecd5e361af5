using System;
using System.IO;
using NUnit.Framework;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Utils.Import;
using Ralmetra.Tests.Parts.Books;

namespace Ralmetra.Tests.Parts.Engine
{
    [TestFixture]
    public class ImporterTests
    {
        private static readonly byte[] Cover = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

        private static string WriteEpub()
        {
            string path = Path.Combine(EngineHost.Start(), "book-" + Guid.NewGuid().ToString("N") + ".epub");
            using (var epub = TestEpub.Create(Cover))
                File.WriteAllBytes(path, epub.ToArray());
            return path;
        }

        [Test]
        public void ImportsAnEpubWithItsMetadataAndCover()
        {
            string path = WriteEpub();

            var result = new Importer { DuplicateAction = DuplicateDetectedAction.ADD_NEW }.Import(path, ContentType.Epub);

            Assert.That(result.EndStatus, Is.EqualTo(ImportState.SUCCESS), result.ErrorReason?.ToString());
            DocumentInfo stored = DocumentInfo.getById(result.Imported.DocumentId);
            Assert.That(stored.Name, Is.EqualTo("Test Book"));
            Assert.That(stored.Author, Is.EqualTo("Ann Author"));
            Assert.That(stored.IsLocalOnly, Is.True);
            string copy = Docs.GetContentAbsolutePath(result.Imported.FileName, Path.GetFileName(path));
            Assert.That(File.ReadAllBytes(copy), Is.EqualTo(File.ReadAllBytes(path)));
            Assert.That(File.ReadAllBytes(Docs.GetContentAbsolutePath(result.Imported.FileName, "miniature.jpg")), Is.EqualTo(Cover));
        }

        [Test]
        public void FailsOnADuplicateWhenToldTo()
        {
            string path = WriteEpub();
            new Importer { DuplicateAction = DuplicateDetectedAction.ADD_NEW }.Import(path, ContentType.Epub);

            var result = new Importer { DuplicateAction = DuplicateDetectedAction.FAIL }.Import(WriteEpub(), ContentType.Epub);

            Assert.That(result.EndStatus, Is.EqualTo(ImportState.FAILED_ON_DUPLICATE));
        }

        [Test]
        public void KeepsTheExistingBookWhenAnUpdateFails()
        {
            string path = Path.Combine(EngineHost.Start(), "book-" + Guid.NewGuid().ToString("N") + ".epub");
            using (var epub = TestEpub.Create(Cover, "Kept " + Guid.NewGuid().ToString("N")))
                File.WriteAllBytes(path, epub.ToArray());
            VersionInfo existing = new Importer { DuplicateAction = DuplicateDetectedAction.ADD_NEW }.Import(path, ContentType.Epub).Imported;
            ContentInfo second = existing.CreateContent();
            second.ContentType = ContentType.Epub;
            second.Filename = "second.epub";
            second.Order = 1;
            second.save();

            var result = new Importer { DuplicateAction = DuplicateDetectedAction.UPDATE }.Import(path, ContentType.Epub);

            Assert.That(result.EndStatus, Is.EqualTo(ImportState.FAILED));
            Assert.That(VersionInfo.getById(existing.Id), Is.Not.Null);
            Assert.That(File.Exists(Docs.GetContentAbsolutePath(existing.FileName, Path.GetFileName(path))), Is.True);
        }
    }
}
