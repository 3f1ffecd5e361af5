/*
 * A map from ushort ids to byte arrays with a compact binary form: a UInt16 entry count, then for
 * each entry a UInt16 id, an Int32 length and the bytes. Typed Put and Get helpers convert values
 * to and from byte arrays. The getters fall back to a default or null when an id is missing or its
 * array is too short. Putting null removes the id, so stored values are never null, and reading
 * adds entries into the existing map rather than replacing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ralmetra.Core.Comm.Data
{
    public class SerializableMap
    {
        /// <summary>
        /// Must equal what SerializeDictionary writes. Example: one entry set by PutLong gives 2 +
        /// (2 + 4 + 8) = 16.
        /// </summary>
        public int ByteLength
        {
            get
            {
                var result = 2; // types count
                foreach (var item in data)
                {
                    result += 2 + // type
                              4 + // length
                              (item.Value != null ? item.Value.Length : 0);
                }
                return result;
            }
        }

        readonly Dictionary<ushort, byte[]> data = new Dictionary<ushort, byte[]>();

        public SerializableMap()
        {
        }

        public SerializableMap(BinaryReader input)
        {
            DeserializeDictionary(input);
        }

        public void DeserializeDictionary(BinaryReader input)
        {
            // Entries with a length of 0 or less are skipped and not stored, so an empty array put
            // earlier does not survive a round trip. A repeated id keeps the later value.
            var size = input.ReadUInt16();
            for (var i = 0; i < size; ++i)
            {
                var type = input.ReadUInt16();
                var bytesLength = input.ReadInt32();
                if (bytesLength > 0)
                {
                    var data = ReadBlock(input, bytesLength);
                    PutItem(type, data);
                }
            }
        }

        /// <summary>
        /// Reads in pieces of at most 81920 bytes; if the stream ends early, the shorter array is
        /// returned and stored.
        /// </summary>
        private static byte[] ReadBlock(BinaryReader input, int count)
        {
            const int chunkSize = 81920;
            if (count <= chunkSize)
            {
                return input.ReadBytes(count);
            }

            using (var buffer = new MemoryStream())
            {
                while (count > 0)
                {
                    var chunk = input.ReadBytes(Math.Min(count, chunkSize));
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

        public void ToStream(BinaryWriter writer)
        {
            SerializeDictionary(writer);
        }
        protected void SerializeDictionary(BinaryWriter writer)
        {
            // Entries go out in the dictionary's enumeration order, not sorted by id.
            writer.Write((ushort)data.Count);
            foreach (var entry in data)
            {
                writer.Write(entry.Key);
                writer.Write(entry.Value != null ? entry.Value.Length : 0);
                writer.Write(entry.Value);
            }
        }

        public byte[] ToByteArray()
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    SerializeDictionary(writer);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Merges into the current entries; ids absent from data keep their old values.
        /// </summary>
        public void FromByteArray(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(ms))
                {
                    DeserializeDictionary(reader);
                }
            }
        }

        /// <summary>
        /// null removes the id; otherwise the array reference itself is stored, not a copy.
        /// </summary>
        public void PutItem(ushort id, byte[] data)
        {
            if (data == null)
            {
                this.data.Remove(id);
                return;
            }

            this.data[id] = data;
        }

        public byte[] GetItem(ushort id)
        {
            if (data.ContainsKey(id))
            {
                return data[id];
            }

            return null;
        }

        public bool HasItem(ushort id)
        {
            return data.ContainsKey(id);
        }

        // byte
        public void PutByte(ushort id, byte val)
        {
            PutItem(id, new byte[] { val });
        }

        /// <summary>
        /// Returns the first byte, or defaultVal when the id is absent or its array is empty.
        /// </summary>
        public byte GetByte(ushort id, byte defaultVal)
        {
            var bytes = GetItem(id);
            if (bytes == null || bytes.Length < 1)
            {
                return defaultVal;
            }

            return bytes[0];
        }

        // short
        public void PutShort(ushort id, short val)
        {
            // BitConverter uses the platform's byte order, so the stored bytes read back correctly
            // only on a platform with the same order.
            PutItem(id, BitConverter.GetBytes(val));
        }

        public short GetShort(ushort id, short defaultVal)
        {
            var bytes = GetItem(id);
            if (bytes == null || bytes.Length < 2)
            {
                return defaultVal;
            }

            return BitConverter.ToInt16(bytes, 0);
        }

        // bool
        public void PutBool(ushort id, bool val)
        {
            // True is stored as 0xff and false as 0; GetBool treats any non-zero byte as true.
            PutItem(id, new[] { val ? (byte)0xff : (byte)0 });
        }

        public bool GetBool(ushort id, bool defaultVal = false)
        {
            var bytes = GetItem(id);
            if (bytes == null || bytes.Length < 1)
            {
                return defaultVal;
            }

            return bytes[0] > 0;
        }

        // int
        public void PutInt(ushort id, int val)
        {
            PutItem(id, BitConverter.GetBytes(val));
        }

        public int GetInt(ushort id, int defaultVal = 0)
        {
            var bytes = GetItem(id);
            // Shorter arrays fall back to the default; longer ones use their first 4 bytes.
            if (bytes == null || bytes.Length < 4)
            {
                return defaultVal;
            }

            return BitConverter.ToInt32(bytes, 0);
        }

        // long
        public void PutLong(ushort id, long val)
        {
            PutItem(id, BitConverter.GetBytes(val));
        }

        public long GetLong(ushort id, long defaultVal = 0)
        {
            var bytes = GetItem(id);
            if (bytes == null || bytes.Length < 8)
            {
                return defaultVal;
            }

            return BitConverter.ToInt64(bytes, 0);
        }

        // string
        public void PutString(ushort id, string val)
        {
            // Null and empty strings both remove the id, so GetString returns null for either.
            PutItem(id, !string.IsNullOrEmpty(val) ? Encoding.UTF8.GetBytes(val) : null);
        }

        public string GetString(ushort id)
        {
            var bytes = GetItem(id);
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        // float
        public void PutFloat(ushort id, float val)
        {
            // Stored as invariant-culture text, so 1.5 becomes the three bytes of "1.5"; GetFloat
            // parses it back and throws if the text is not a number.
            var str = val.ToString(CultureInfo.InvariantCulture);
            PutString(id, str);
        }

        public float GetFloat(ushort id, float defaultVal)
        {
            var str = GetString(id);
            if (str == null)
            {
                return defaultVal;
            }

            return float.Parse(str, CultureInfo.InvariantCulture);
        }

        // double
        public void PutDouble(ushort id, double val)
        {
            var str = val.ToString(CultureInfo.InvariantCulture);
            PutString(id, str);
        }

        public double GetDouble(ushort id, double defaultVal)
        {
            var str = GetString(id);
            if (str == null)
            {
                return defaultVal;
            }

            return double.Parse(str, CultureInfo.InvariantCulture);
        }

        // decimal
        public decimal GetDecimal(ushort id, decimal defaultVal)
        {
            var str = GetString(id);
            if (str == null)
            {
                return defaultVal;
            }

            // decimal.Parse throws on text that is not a number in invariant format.
            return decimal.Parse(str, CultureInfo.InvariantCulture);
        }

        public void PutDecimal(ushort id, decimal val)
        {
            var str = val.ToString(CultureInfo.InvariantCulture);
            PutString(id, str);
        }



        /// <summary>
        /// A public GetEnumerator lets foreach iterate the raw entries, even though the class
        /// implements no enumerable interface.
        /// </summary>
        public IEnumerator<KeyValuePair<ushort, byte[]>> GetEnumerator()
        {
            return data.GetEnumerator();
        }
    }
}
