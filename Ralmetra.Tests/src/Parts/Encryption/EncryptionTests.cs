using System.IO.Compression;
using System.Text;
using Daltevan.Storage;
using Daltevan.Storage.Zip;
using Ralmetra.Core.Utils.Encryption;

namespace Ralmetra.Tests.Parts.Encryption
{
    [TestFixture]
    public class EncryptionTests
    {
        [Test]
        public void DecryptingStream_ReadsWhatEncryptionFacadeWroteWithPublicationKey()
        {
            var key = EncryptionKey.GenerateRandomEncryptionKey();
            var text = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Lalka, tom pierwszy. ", 700)));
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, new EncryptionFacade(key).ProcessEncryption(text));
                Assert.That(File.ReadAllBytes(path), Is.Not.EqualTo(text));

                using var stream = new DecryptingStream(key, 4096);
                stream.open(path);
                var read = new MemoryStream();
                stream.CopyTo(read);

                Assert.That(read.ToArray(), Is.EqualTo(text));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Test]
        public void EncryptedEpub_OpensAsZipThroughDecryptingStream()
        {
            var key = EncryptionKey.GenerateRandomEncryptionKey();
            var epub = new MemoryStream();
            using (var zip = new ZipArchive(epub, ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry("OEBPS/ch1.html").Open()))
                w.Write("<p>Lalka</p>");

            var stream = new DecryptingStream(key, false);
            stream.open(new MemoryStream(new EncryptionFacade(key).ProcessEncryption(epub.ToArray())));
            var end = new byte[22];
            stream.Seek(-end.Length, SeekOrigin.End);
            Assert.That(stream.Read(end, 0, end.Length), Is.EqualTo(end.Length));
            Assert.That(end, Is.EqualTo(epub.ToArray().TakeLast(end.Length)));
            stream.Seek(0, SeekOrigin.Begin);
            using IStorageProvider storage = new ZipStorage(new ZipArchive(stream), true, true);
            using var reader = new StreamReader(storage.GetFile("OEBPS/ch1.html").OpenRead());

            Assert.That(stream.Length, Is.EqualTo(epub.Length));
            Assert.That(reader.ReadToEnd(), Is.EqualTo("<p>Lalka</p>"));
        }

        [Test]
        public void EncryptString_DecryptString_RoundTripWithKeyAndIv()
        {
            var key = Encoding.ASCII.GetBytes("0123456789abcdef");
            var iv = Encoding.ASCII.GetBytes("fedcba9876543210");

            var encrypted = EncryptingStream.EncryptString("Pan Ignacy siedział", key, iv);

            Assert.That(DecryptingStream.DecryptString(encrypted, key, iv), Is.EqualTo("Pan Ignacy siedział"));
        }

        [Test]
        public void ResponseForChallenge_IsMd5HexOfChallengeAndSalt()
        {
            Assert.That(ChallengeResponse.ResponseForChallenge("abc|0", "salt"), Is.EqualTo("4145f7926edea512a18889bc42055726"));
        }
    }
}
