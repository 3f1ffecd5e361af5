/*
 * Base packet with a fixed header of a 32-bit protocol version, a 16-bit type and a 32-bit length,
 * written by ToStream in that order and read back by the reader constructor. Subclasses override
 * the virtual properties and ToStream, and use the length-prefixed UTF-8 string helpers for their
 * contents.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Exceptions;
using System.Security.Cryptography;
using System.Text;

namespace Ralmetra.Core.Comm.Packets
{
    public class Packet
    {
        protected short type = 0;
        protected uint len = 0;
        /// <summary>
        /// Kept when the reader constructor is told not to read a header.
        /// </summary>
        protected int protVer = 10;
        protected Stream payload = null;

        public string RequestId { get; set; }

        public Enums.Versions Version
        {
            get { return (Enums.Versions)protVer; }
        }

        public virtual int ProtocolVersion
        {
            get { return protVer; }
            set
            {
                // Accepted range is V1 through V20 inclusive; anything else throws
                // InvalidVersionException, including from the constructors that take a version.
                if (value >= (int)Enums.Versions.V1 && value <= (int)Enums.Versions.V20)
                {
                    protVer = value;
                }
                else
                {
                    throw new InvalidVersionException("Unknown version:" + value.ToString());
                }
            }
        }

        public Enums.Versions PacketVersion
        {
            get { return (Enums.Versions)ProtocolVersion; }
        }

        /// <summary>
        /// Packet type
        /// </summary>
        public virtual short Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Packet length 
        /// </summary>
        public virtual uint Length
        {
            get { return len; }
            protected set { len = value; }
        }

        public virtual Stream Payload
        {
            get { return payload; }
            set { payload = value; }
        }

        public Packet() : this((int)Enums.ProtocolVersions.LatestVersion) { }

        public Packet(int ver)
        {
            ProtocolVersion = ver;
        }

        public Packet(BinaryReader input) : this(input, true) { }

        public Packet(BinaryReader input, bool readInput)
        {
            if (readInput)
            {
                // The header is 10 bytes: version, type and length, in the order ToStream writes
                // them.
                protVer = input.ReadInt32();
                type = input.ReadInt16();
                len = input.ReadUInt32();
            }
        }

        public Packet(Packet basePacket)
        {
            CopyBaseInfo(basePacket, this);
        }

        public virtual void ToStream(BinaryWriter writer)
        {
            writer.Write(ProtocolVersion);
            writer.Write(Type);
            writer.Write(Length);
        }

        public static void CopyBaseInfo(Packet from, Packet to)
        {
            to.Type = from.Type;
            to.ProtocolVersion = from.ProtocolVersion;
            // Uses the virtual setters, so a subclass such as AutoSerializedPacket may ignore the
            // Length assignment; Payload and RequestId are not copied.
            to.Length = from.Length;
        }

        protected int GetEncodedStringLength(string s)
        {
            if (s == null) return 4;
            // Example: "héllo" is 6 UTF-8 bytes, giving 10 with the 4-byte prefix; null counts as
            // the prefix only.
            return 4 + Encoding.UTF8.GetByteCount(s);
        }
                
        protected string ReadString(BinaryReader reader)
        {
            var len = reader.ReadInt32();

            // A zero length yields null, so an empty string written by writeString reads back as
            // null.
            if (len == 0)
            {
                return null;
            }

            if (len < 0)
            {
                throw new InvalidDataException("Invalid string length: " + len.ToString());
            }

            byte[] raw = ReadBytesInChunks(reader, len);
            string str = Encoding.UTF8.GetString(raw, 0, raw.Length);

            return str;
        }

        private static byte[] ReadBytesInChunks(BinaryReader reader, int count)
        {
            // Counts above 81920 bytes are read in 81920-byte pieces, for example 200000 bytes as
            // 81920, 81920 and 36160.
            const int chunkSize = 81920;
            if (count <= chunkSize)
            {
                return reader.ReadBytes(count);
            }

            using (var buffer = new MemoryStream())
            {
                while (count > 0)
                {
                    byte[] chunk = reader.ReadBytes(Math.Min(count, chunkSize));
                    // ReadBytes returns an empty array at end of stream; the loop then stops and
                    // the result may be shorter than count.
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
            if (string.IsNullOrEmpty(s))
            {
                // Null and empty both become a zero length prefix.
                writer.Write(0);
            }
            else
            {
                int totallen = GetEncodedStringLength(s) - 4;
                // The prefix holds the UTF-8 byte count, not the character count; Write(byte[])
                // then adds the bytes without another prefix.
                writer.Write(totallen);
                writer.Write(Encoding.UTF8.GetBytes(s));
            }
        }

        public virtual bool IsError
        {
            get
            {
                // Odd type codes mark errors; in C# a negative odd value gives -1 here, so for
                // example -3 is not an error.
                return Type % 2 == 1;
            }
        }

        public override string ToString()
        {
            return string.Format("packet [{0} v{1}]", GetType().Name, (Enums.Versions)ProtocolVersion);
        }
    }
}
