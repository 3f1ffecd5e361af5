/*
 * Holds the metadata of one file item and converts it to and from a binary layout of a type byte,
 * the zipped, delete and script flags, a 32-bit length and the name. The reader constructor starts
 * at the flags, so the caller must already have consumed the type byte.
 */
using Ralmetra.Core.Comm.Data.Metadata;
using System.IO;

namespace Ralmetra.Core.Comm.Data.Deprecated.Version_5.Metadata
{
    public class FileMetadata : AbstractItemData
    {
        protected int fileLen;
        protected bool zipped;
        protected string name;
        protected bool toDel;
        protected bool isScript;

        /// <summary>
        /// The 8 bytes are the type byte, three one-byte flags and the four-byte length;
        /// getStringBytesLen supplies the name's size.
        /// </summary>
        public override int Length => 8 + getStringBytesLen(name);
        public int FileLength { get => fileLen; set => fileLen = value; }
        public bool Zipped { get => zipped; set => zipped = value; }
        public string Name { get => name; set => name = value; }
        public bool Delete { get => toDel; set => toDel = value; }
        public bool IsScript { get => isScript; set => isScript = value; }

        public FileMetadata()
        {
            type = ItemDataType.FILE;
        }

        public FileMetadata(string name, int len) : this()
        {
            Name = name;
            // The match is case-sensitive, so "a.ZIP" is not marked zipped, and a null name throws
            // here.
            Zipped = name.EndsWith(".zip");
            FileLength = len;
        }

        public FileMetadata(BinaryReader reader) : this()
        {
            zipped = reader.ReadBoolean();
            toDel = reader.ReadBoolean();
            isScript = reader.ReadBoolean();
            fileLen = reader.ReadInt32();
            name = readString(reader);
        }

        public virtual void toStream(BinaryWriter writer)
        {
            writer.Write((byte)type);
            writer.Write(zipped);
            writer.Write(toDel);
            writer.Write(isScript);
            writer.Write(fileLen);
            writeString(writer, name);
            writer.Flush();
        }

    }
}
