using System.Text;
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
        public void DecryptingStream_SeeksIntoTheMiddle()
        {
            var key = EncryptionKey.GenerateRandomEncryptionKey();
            var text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 1000).Select(i => (char)('a' + i % 26))));

            using var stream = new DecryptingStream(key, 64);
            stream.open(new MemoryStream(new EncryptionFacade(key).ProcessEncryption(text)));
            stream.Seek(500, SeekOrigin.Begin);
            var buffer = new byte[40];
            int read = stream.Read(buffer, 0, buffer.Length);

            Assert.That(buffer.Take(read), Is.EqualTo(text.Skip(500).Take(40)));
        }

        [Test]
        public void EncryptString_DecryptString_RoundTripWithKeyAndIv()
        {
            var key = Encoding.ASCII.GetBytes("0123456789abcdef");
            var iv = Encoding.ASCII.GetBytes("fedcba9876543210");

            var encrypted = EncryptingStream.EncryptString("secret password", key, iv);

            Assert.That(DecryptingStream.DecryptString(encrypted, key, iv), Is.EqualTo("secret password"));
        }

        [Test]
        public void ResponseForChallenge_IsMd5HexOfChallengeAndSalt()
        {
            Assert.That(ChallengeResponse.ResponseForChallenge("abc|0", "salt"), Is.EqualTo("4145f7926edea512a18889bc42055726"));
        }
    }
}
