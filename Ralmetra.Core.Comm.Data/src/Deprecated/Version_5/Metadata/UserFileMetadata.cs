/*
 * Extends the file metadata with an application id, a user file id and a last-modified time,
 * stored after the base fields as three 64-bit values. toStream writes the whole base layout
 * itself and then these values, in the same order the reader constructor reads them back.
 */
using Ralmetra.Core.Comm.Data.Metadata;
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.Deprecated.Version_5.Metadata
{
    public class UserFileMetadata : FileMetadata
    {
        protected long usrFileId;
        protected long appId;
        protected DateTime lastModified;

        /// <summary>
        /// Adds 24 bytes, one 8-byte value each for the two ids and the time's ticks.
        /// </summary>
        public override int Length => base.Length + 8 + 16;
        public long UserFileId { get => usrFileId; set => usrFileId = value; }
        public long ApplicationId { get => appId; set => appId = value; }
        public DateTime LastModified { get => lastModified; set => lastModified = value; }

        public UserFileMetadata()
        {
            type = ItemDataType.USER_FILE;
        }

        public UserFileMetadata(BinaryReader reader) : base(reader)
        {
            appId = reader.ReadInt64();
            usrFileId = reader.ReadInt64();
            // Only the ticks are stored, so the DateTimeKind comes back as Unspecified.
            lastModified = new DateTime(reader.ReadInt64());
            // This reset is needed because the base constructor set the type to FILE.
            type = ItemDataType.USER_FILE;
        }

        public UserFileMetadata(string name, int len) : this()
        {
            Name = name;
            Zipped = name.EndsWith(".zip");
            FileLength = len;
        }

        public override void toStream(BinaryWriter writer)
        {
            writer.Write((byte)type);
            writer.Write(zipped);
            writer.Write(toDel);
            writer.Write(isScript);
            writer.Write(fileLen);
            writeString(writer, name);
            writer.Write(appId);
            writer.Write(usrFileId);
            writer.Write(lastModified.Ticks);
            writer.Flush();
        }
    }
}
