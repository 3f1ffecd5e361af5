using System.Text;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.UsbCommon;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class JsonDbTests
    {
        private sealed class TestSecurity : AbstractAesSecurity
        {
            protected override byte[] GetIdeSerialInternal() => Encoding.ASCII.GetBytes("IDE1");
            protected override byte[] GetVolumeSerialInternal() => Encoding.ASCII.GetBytes("VOL1");
            protected override byte[] GetOsSerialInternal() => Encoding.ASCII.GetBytes("OS1");
        }

        [Test]
        public async Task EncryptedFile_KeepsUserBooksStatusesAndSignedPlan_AcrossRuns()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("db").FullName, "db.json");
            IDbSecurity security = new TestSecurity();
            var serializer = new EncryptedSerializerDecorator(new PlainSerializer(), security);
            IKindleDatabase db = new JsonDb(serializer, file);
            db.SetUser("reader@example.com", security.Encrypt("secret"));
            db.User.AddBook(new BookMeta { Id = 1, Title = "Lalka", DeviceStatus = DeviceBookStatus.New, WasDownloaded = true });
            db.User.AddBook(new BookMeta { Id = 2, Title = "Potop", DeviceStatus = DeviceBookStatus.New });
            db.User.Unlimited = new Unlimited(security.GetUnlimitedHmacKey()) { MaxKindleCount = 1, SecondsTillExpiration = 3600 };
            db.User.Unlimited.Save();
            await db.UpdateBookDeviceStatus(new List<DeviceBookMeta>());

            Assert.That(File.ReadAllText(file), Does.Not.Contain("Lalka"));
            IKindleDatabase reloaded = new JsonDb(serializer, file);
            Assert.That(reloaded.User.AllBooks.Select(b => b.DeviceStatus), Is.EqualTo(new[] { DeviceBookStatus.RemovedFromDevice, DeviceBookStatus.New }));
            Assert.That(security.DecryptPassword(reloaded.User.Password), Is.EqualTo("secret"));
            Assert.That(reloaded.User.Unlimited.IsValid(security.GetUnlimitedHmacKey()), Is.True);
            reloaded.User.Unlimited.MaxKindleCount = 5;
            Assert.That(reloaded.User.Unlimited.IsValid(security.GetUnlimitedHmacKey()), Is.False);
        }
    }
}
