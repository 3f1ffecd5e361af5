/*
 * Base for the items inside a metadata block, each of which starts with a one-byte ItemDataType
 * tag. Read consumes the tag and builds the matching item from the rest of the reader. For file,
 * plugin and user-file items, the protocol version picks between the deprecated version-5 classes
 * and the current ones; script and URL reference items have one layout only. Subclasses report
 * their byte size through Length and share UTF-8 string helpers whose byte count agrees with
 * getStringBytesLen.
 */
using System;
using System.IO;
using System.Text;
using Protocol_5 = Ralmetra.Core.Comm.Data.Deprecated.Version_5.Metadata;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public abstract class AbstractItemData
    {
        /// <summary>
        /// Protocol versions below this value choose the version-5 layouts in Read; 6 and above
        /// choose the current classes.
        /// </summary>
        protected const int PROTOCOL_VERSION_HASH_CHECK = 6;

        protected ItemDataType type;

        public abstract int Length { get; }

        public static AbstractItemData Read(BinaryReader reader, int protocolVer)
        {
            // Each constructor starts reading right after this tag byte; any tag not listed
            // throws.
            var btype = (ItemDataType)reader.ReadByte();
            switch (btype)
            {
                case ItemDataType.FILE:
                    if (protocolVer < PROTOCOL_VERSION_HASH_CHECK)
                    {
                        return new Protocol_5.FileMetadata(reader);
                    }
                    else
                    {
                        return new FileMetadata(reader);
                    }
                case ItemDataType.PLUGIN:
                    if (protocolVer < PROTOCOL_VERSION_HASH_CHECK)
                    {
                        return new Protocol_5.PluginFileMetadata(reader);
                    }
                    else
                    {
                        return new PluginFileMetadata(reader);
                    }
                case ItemDataType.USER_FILE:
                    if (protocolVer < PROTOCOL_VERSION_HASH_CHECK)
                    {
                        return new Protocol_5.UserFileMetadata(reader);
                    }
                    else
                    {
                        return new UserFileMetadata(reader);
                    }
                case ItemDataType.SCRIPT:
                    return new ScriptData(reader);
                case ItemDataType.URL_CONTENT_REF:
                    return new UrlContentRef(reader);
                default:
                    throw new Exception("Unexpected item data type ");
            }
        }

        public ItemDataType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// An Int32 byte count followed by UTF-8 bytes; a count of 0 returns null rather than an
        /// empty string.
        /// </summary>
        protected virtual string readString(BinaryReader reader)
        {
            var len = reader.ReadInt32();
            if (len == 0)
            {
                return null;
            }
            var bs = readBlock(reader, len);
            return Encoding.UTF8.GetString(bs, 0, bs.Length);
        }

        /// <summary>
        /// Reads in pieces of at most 81920 bytes, stopping early at end of stream and returning
        /// only what was read.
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

        /// <summary>
        /// Null and empty both write a count of 0, which readString turns into null, so an empty
        /// string does not survive a round trip.
        /// </summary>
        protected virtual void writeString(BinaryWriter writer, string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                writer.Write(0);
                return;
            }
            var bs = Encoding.UTF8.GetByteCount(s);
            writer.Write(bs);
            var b = Encoding.UTF8.GetBytes(s);
            writer.Write(b, 0, bs);
        }

        /// <summary>
        /// Must match writeString: 4 for the count plus the UTF-8 size. For example, "é" (2 bytes)
        /// gives 6, and null or empty gives 4.
        /// </summary>
        protected virtual int getStringBytesLen(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                return 4;
            }
            else
            {
                return Encoding.UTF8.GetByteCount(s) + 4;
            }
        }
    }
}
