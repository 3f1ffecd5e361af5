using System.Text;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Tests.Parts.Mobi;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class MountedDeviceTests
    {
        private string _kindle;

        [SetUp]
        public void SetUp() => _kindle = Directory.CreateTempSubdirectory("kindle").FullName;

        [TearDown]
        public void TearDown() => Directory.Delete(_kindle, true);

        [Test]
        public async Task CopyToKindle_ThenStatsFromMbpAndSdrMbs_ThenDelete()
        {
            var device = new MountedDevice(new GenericUsbDevice("B00E1234567890AB", _kindle));
            device.CopyToKindle(new MemoryStream(MobiBooks.RalmetraBook()), 12345);
            string docs = Path.Combine(_kindle, "documents");
            Assert.That(File.Exists(Path.Combine(docs, "12345.azw")));

            var mbp = new byte[216];
            mbp[214] = 3; mbp[215] = 9;  // big-endian 777
            File.WriteAllBytes(Path.Combine(docs, "12345.mbp"), mbp);
            Assert.That((await device.CollectReadingStats()).Single().FurthestReadingPoint, Is.EqualTo(777));

            Directory.CreateDirectory(Path.Combine(docs, "12345.sdr"));
            var mbs = new List<byte> { 0, 3, (byte)'f', (byte)'p', (byte)'r', 3, 0, 0, 3 };
            mbs.AddRange(Encoding.ASCII.GetBytes("500"));
            mbs.AddRange(new byte[] { 3, (byte)'l', (byte)'p', (byte)'r', 7, 2, 3, 0, 0, 0 });
            mbs.AddRange(Encoding.ASCII.GetBytes("420:900"));
            File.WriteAllBytes(Path.Combine(docs, "12345.sdr", "a.mbs"), mbs.ToArray());
            var stats = (await device.CollectReadingStats()).Single();
            Assert.That((stats.RalmetraBookId, stats.FurthestReadingPoint, stats.LastReadingPoint), Is.EqualTo(((long?)12345, 500L, 420L)));

            await device.DeleteBooksFromDevice(new long[] { 12345 });
            Assert.That(File.Exists(Path.Combine(docs, "12345.azw")), Is.False);
        }
    }
}
