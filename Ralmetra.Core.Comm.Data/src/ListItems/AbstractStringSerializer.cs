/*
 * Encodes strings as an Int32 byte count followed by UTF-16 little-endian bytes
 * (Encoding.Unicode), and reports the encoded size so callers can precompute record lengths. A
 * null and an empty string both write a count of 0, and a count of 0 reads back as null.
 */
using System;
using System.IO;
using System.Text;

namespace Ralmetra.Core.Comm.Data.ListItems
{
    public abstract class AbstractStringSerializer
    {
        protected int getEncodedStringLength(string s)
        {
            if (s == null)
            {
                return 4;
            }
            // Example: "ab" is 4 UTF-16 bytes, so the result is 8.
            return 4 + Encoding.Unicode.GetByteCount(s);
        }

        protected string readString(BinaryReader reader)
        {
            int len = reader.ReadInt32();
            if (len == 0)
            {
                return null;
            }
            byte[] data = readBlock(reader, len);
            return Encoding.Unicode.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// Reads large blocks in 81920-byte pieces. If the stream ends early the loop stops and
        /// returns only the bytes that were there, so the decoded string can be shorter than
        /// declared.
        /// </summary>
        private static byte[] readBlock(BinaryReader reader, int count)
        {
            const int chunkSize = 81920;
            if (count <= chunkSize)
            {
                return reader.ReadBytes(count);
            }

            using (var buffer = new MemoryStream())
            {
                while (count > 0)
                {
                    var chunk = reader.ReadBytes(Math.Min(count, chunkSize));
                    if (chunk.Length == 0)
                    {
                        break;
                    }
                    buffer.Write(chunk, 0, chunk.Length);
                    count -= chunk.Length;
                }
                return buffer.ToArray();
            }
        }

        protected void writeString(BinaryWriter writer, string s)
        {
            if (s == null)
            {
                writer.Write(0);
                return;
            }
            writer.Write(getEncodedStringLength(s) - 4);
            writer.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
