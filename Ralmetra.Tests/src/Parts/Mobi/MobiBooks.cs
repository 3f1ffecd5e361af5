using System.Text;

namespace Ralmetra.Tests.Parts.Mobi
{
    /// <summary>
    /// MOBI books made in memory for the tests: a Palm database whose record 0 carries the MOBI
    /// header and EXTH records.
    /// </summary>
    internal static class MobiBooks
    {
        internal static readonly DateTime LicenseEnd = new DateTime(2027, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        internal static byte[] RalmetraBook()
        {
            var license = new byte[8];
            BE(license, 0, (uint)((long)(LicenseEnd - DateTime.UnixEpoch).TotalSeconds >> 32));
            BE(license, 4, (uint)(LicenseEnd - DateTime.UnixEpoch).TotalSeconds);
            var kf8Boundary = new byte[4];
            BE(kf8Boundary, 0, 2);
            return Pdb("Lalka",
                Record0(6, 1000, "Lalka – tom I", (100, Encoding.UTF8.GetBytes("Bolesław Prus")), (113, Ascii("12345")), (208, Ascii("wm")), (406, license), (121, kf8Boundary)),
                Ascii("BOUNDARY"),
                Record0(8, 2000, "Lalka – tom I", (406, license)));
        }

        internal static byte[] Record0(uint version, uint textLength, string title, params (uint Type, byte[] Data)[] exth)
        {
            const int mobiLength = 116;
            var record = new MemoryStream();
            record.Write(new byte[16 + mobiLength]);
            if (exth.Length > 0)
            {
                record.Write(Ascii("EXTH"));
                record.Write(new byte[8]);
                foreach (var (type, data) in exth)
                {
                    var head = new byte[8];
                    BE(head, 0, type);
                    BE(head, 4, (uint)data.Length + 8);
                    record.Write(head);
                    record.Write(data);
                }
            }

            int nameOffset = (int)record.Length;
            byte[] name = Encoding.UTF8.GetBytes(title);
            record.Write(name);
            byte[] bytes = record.ToArray();
            BE(bytes, 4, textLength);
            Ascii("MOBI").CopyTo(bytes, 16);
            BE(bytes, 20, mobiLength);
            BE(bytes, 28, 65001);
            BE(bytes, 36, version);
            BE(bytes, 84, (uint)nameOffset);
            BE(bytes, 88, (uint)name.Length);
            BE(bytes, 128, exth.Length > 0 ? 0x40u : 0);
            if (exth.Length > 0)
            {
                BE(bytes, 16 + mobiLength + 4, (uint)(nameOffset - 16 - mobiLength));
                BE(bytes, 16 + mobiLength + 8, (uint)exth.Length);
            }

            return bytes;
        }

        /// <summary>Palm database: 78-byte header, 8-byte record entries, 2 gap bytes, the records.</summary>
        internal static byte[] Pdb(string name, params byte[][] records)
        {
            var header = new byte[78 + 8 * records.Length + 2];
            Encoding.UTF8.GetBytes(name).CopyTo(header, 0);
            Ascii("BOOKMOBI").CopyTo(header, 60);
            header[76] = (byte)(records.Length >> 8);
            header[77] = (byte)records.Length;
            var file = new MemoryStream();
            file.Write(header);
            for (int i = 0; i < records.Length; i++)
            {
                BE(header, 78 + 8 * i, (uint)file.Length);
                header[78 + 8 * i + 7] = (byte)i;
                file.Write(records[i]);
            }

            byte[] bytes = file.ToArray();
            header.CopyTo(bytes, 0);
            return bytes;
        }

        internal static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        internal static void BE(byte[] buffer, int offset, uint value)
        {
            for (int i = 0; i < 4; i++)
            {
                buffer[offset + i] = (byte)(value >> (24 - 8 * i));
            }
        }
    }
}
