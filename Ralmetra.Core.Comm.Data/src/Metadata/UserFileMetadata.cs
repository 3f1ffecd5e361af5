/*
 * Extends the file record with an application id, a user file id and a last-modified time, added
 * after the inherited fields as three 64-bit values in that order. The reader constructor lets the
 * base read the shared fields first and then reads the three values. toStream writes the whole
 * record itself instead of calling the base version.
 */
using Ralmetra.Core;
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public class UserFileMetadata : FileMetadata
    {
        protected long usrFileId;
        protected long appId;

        protected DateTime lastModified;

        public override int Length
        {
            get
            {
                // The extra 24 bytes are the three Int64 values written after the hash.
                return base.Length + 24;
            }
        }

        public long UserFileId
        {
            get
            {
                return usrFileId;
            }

            set
            {
                usrFileId = value;
            }
        }

        public long ApplicationId
        {
            get
            {
                return appId;
            }

            set
            {
                appId = value;
            }
        }

        public DateTime LastModified
        {
            get
            {
                return lastModified;
            }

            set
            {
                lastModified = value;
            }
        }

        public UserFileMetadata()
        {
            type = ItemDataType.USER_FILE;
        }

        public UserFileMetadata(BinaryReader reader) : base(reader)
        {
            appId = reader.ReadInt64();
            usrFileId = reader.ReadInt64();
            // The time is stored as raw ticks, so the restored DateTime has an unspecified Kind.
            lastModified = new DateTime(reader.ReadInt64());
            // The base constructor chain sets the tag to FILE, so it is set back here.
            type = ItemDataType.USER_FILE;
        }

        public UserFileMetadata(string name, int len) : this()
        {
            this.Name = name;
            this.Zipped = name.EndsWith(".zip");
            this.FileLength = len;
        }

        public override void toStream(BinaryWriter writer)
        {
            writer.Write((byte)type);

            writer.Write(zipped);
            writer.Write(toDel);
            writer.Write(isScript);
            writer.Write(fileLen);
            
            writeString(writer, name);
            byte hashLen = FileHash != null ? (byte)FileHash.Length : (byte)0;
            writer.Write(hashLen);
            if (hashLen > 0)
            {
                writer.Write(FileHash);
            }
            writer.Write(appId);
            writer.Write(usrFileId);
            writer.Write(lastModified.Ticks);

            writer.Flush();
        }
    }
}
