using System.Text;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Requests.Stats;
using Ralmetra.Core.Comm.Packets.Responses;

namespace Ralmetra.Tests.Parts.Comm
{
    public class PacketTests
    {
        [Test]
        public void LoginRequestIsReadBackAsWritten()
        {
            var book = new BookReadSessions { BookId = 7 };
            book.AddReadSession(new SingleReadSession { ReadTimeSeconds = 90, WordCount = 300, WasListening = true });
            var request = new LoginRequest
            {
                User = Encoding.UTF8.GetBytes("anna"),
                Password = Encoding.UTF8.GetBytes("secret"),
                DeviceId = 42,
                AppVersion = "5.0",
                ClientSequenceNumber = 3
            };
            request.AddReadStats(book);
            request.SaveSessions();

            var stream = new MemoryStream();
            request.ToStream(new BinaryWriter(stream));
            stream.Position = 0;
            var read = (LoginRequest)RequestFactory.ReadBinaryRequest(new BinaryReader(stream));

            Assert.That(Encoding.UTF8.GetString(read.User), Is.EqualTo("anna"));
            Assert.That(Encoding.UTF8.GetString(read.Password), Is.EqualTo("secret"));
            Assert.That(read.DeviceId, Is.EqualTo(42));
            Assert.That(read.AppVersion, Is.EqualTo("5.0"));
            Assert.That(read.ClientSequenceNumber, Is.EqualTo(3));
            var readBook = read.GetSessions().Single();
            Assert.That(readBook.BookId, Is.EqualTo(7));
            var session = readBook.GetSessions().Single();
            Assert.That(session.ReadTimeSeconds, Is.EqualTo(90));
            Assert.That(session.WordCount, Is.EqualTo(300));
            Assert.That(session.WasListening, Is.True);
        }

        [Test]
        public void TokenResponseIsReadBackAsWritten()
        {
            var response = new TokenResponse
            {
                Token = "t0k3n",
                TokenType = "Pdf",
                RedirectUrl = "http://127.0.0.1/play/login/",
                AutoLoginUrl = "http://127.0.0.1/play/auto/"
            };

            var stream = new MemoryStream();
            response.ToStream(new BinaryWriter(stream));
            stream.Position = 0;
            var read = (TokenResponse)ResponseFactory.ReadResponse(new BinaryReader(stream));

            Assert.That(read.Token, Is.EqualTo("t0k3n"));
            Assert.That(read.TokenType, Is.EqualTo("Pdf"));
            Assert.That(read.RedirectUrl, Is.EqualTo("http://127.0.0.1/play/login/"));
            Assert.That(read.AutoLoginUrl, Is.EqualTo("http://127.0.0.1/play/auto/"));
        }

        [Test]
        public void UrlContentRefReadsBackTheUserFileMetadataItCarries()
        {
            var meta = new DocMetadata();
            meta.addItem(new UrlContentRef
            {
                Url = "http://127.0.0.1/kindle/7",
                FileMeta = new UserFileMetadata("notes.epub", 1200) { ApplicationId = 5, UserFileId = 77, LastModified = new DateTime(2026, 12, 1) }
            });

            var stream = new MemoryStream();
            meta.write(stream);
            stream.Position = 0;
            var link = (UrlContentRef)((DocMetadata)MetadataReader.read(new BinaryReader(stream), 6)).Items.Single();

            var file = link.FileMeta as UserFileMetadata;
            Assert.That(file, Is.Not.Null);
            Assert.That(file.Name, Is.EqualTo("notes.epub"));
            Assert.That(file.FileLength, Is.EqualTo(1200));
            Assert.That(file.ApplicationId, Is.EqualTo(5));
            Assert.That(file.UserFileId, Is.EqualTo(77));
            Assert.That(file.LastModified, Is.EqualTo(new DateTime(2026, 12, 1)));
        }

        [Test]
        public void DocMetadataReadsBackAFileItemTakenOverFromTheOlderLayout()
        {
            var meta = new DocMetadata();
            meta.addItem(new FileMetadata(new Ralmetra.Core.Comm.Data.Deprecated.Version_5.Metadata.FileMetadata("lalka.epub", 6541)));

            var stream = new MemoryStream();
            meta.write(stream);
            stream.Position = 0;
            var file = (FileMetadata)((DocMetadata)MetadataReader.read(new BinaryReader(stream), 6)).Items.Single();

            Assert.That(file.Name, Is.EqualTo("lalka.epub"));
            Assert.That(file.FileLength, Is.EqualTo(6541));
        }

        [Test]
        public void DocMetadataLengthIsWhatItWrites()
        {
            var meta = new DocMetadata();
            meta.addItem(new UrlContentRef { Url = "http://127.0.0.1/kindle/7", FileMeta = new FileMetadata("lalka.epub", 6541) });
            meta.addItem(new ScriptData { Script = "UPDATE books SET read = 1" });

            var stream = new MemoryStream();
            meta.write(stream);

            Assert.That(meta.Length, Is.EqualTo(stream.Length));
        }
    }
}
