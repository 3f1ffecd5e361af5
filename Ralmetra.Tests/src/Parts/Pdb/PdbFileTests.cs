using System.Text;
using SharpPdb;

namespace Ralmetra.Tests.Parts.Pdb
{
    [TestFixture]
    public class PdbFileTests
    {
        [Test]
        public void Unserialize_ReadsHeaderAndEveryRecord()
        {
            var file = new PdbFile();
            file.Unserialize(new MemoryStream(TwoRecordPdb()));

            Assert.That(file.Header.Name, Is.EqualTo("Lalka"));
            Assert.That(file.Header.PDBType + file.Header.Creator, Is.EqualTo("BOOKMOBI"));
            Assert.That(file.RecordList.Entries.Select(e => Encoding.ASCII.GetString(e.RawData)), Is.EqualTo(new[] { "hello", "world!" }));
        }

        // A PDB as Palm writes it: 78-byte header with the record count, 8-byte entries (big-endian), two pad bytes, data.
        private static byte[] TwoRecordPdb()
        {
            var s = new MemoryStream();
            void U32(uint v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
            void U16(int v) => s.Write(new[] { (byte)(v >> 8), (byte)v });

            var name = new byte[32];
            Encoding.ASCII.GetBytes("Lalka").CopyTo(name, 0);
            s.Write(name);
            U16(0); U16(0);
            for (int i = 0; i < 6; i++) U32(0);
            s.Write(Encoding.ASCII.GetBytes("BOOKMOBI"));
            U32(2);
            U32(0); U16(2);
            U32(96); U32(0);
            U32(101); U32(1);
            U16(0);
            s.Write(Encoding.ASCII.GetBytes("helloworld!"));
            return s.ToArray();
        }
    }
}
