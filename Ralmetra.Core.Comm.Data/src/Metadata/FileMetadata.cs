/*
 * Describes a file item and turns it into, or reads it back from, a binary record. The reader
 * constructor restores the fields in the same order toStream writes them, without the leading type
 * tag, and Length gives the byte count of that record. An optional content type rides inside the
 * name string as a prefix of the form //n//. encodeContentType adds the prefix on write, and
 * decodeContentType strips it back into FileType on read. A further constructor builds an instance
 * from the older version-5 class.
 */
using Ralmetra.Core;
using System;
using Ralmetra.Core.Comm.Data.Deprecated.Version_5.Metadata;
using Ralmetra.Core.Comm.Data.ListItems;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public class FileMetadata : AbstractItemData
    {
        protected int fileLen = 0;
        protected bool zipped = false;
        protected string name = null;
        protected bool toDel = false;
        protected bool isScript;
        private const string CONTENT_FIX = "//";

        public override int Length
        {
            get
            {
                int nameLength;
                if (FileType.HasValue)
                {
                    nameLength = getStringBytesLen(encodeContentType() + name);
                }
                else
                {
                    nameLength = getStringBytesLen(name);
                }
                // The 9 fixed bytes are the type tag, the three flags, the four-byte file length
                // and the one-byte hash length, as toStream writes them. For example, a FileType
                // of 3 with the name "a.txt" measures the string "//3//a.txt".
                return 9 + nameLength + (FileHash != null ? FileHash.Length : 0);
            }
        }

        public int FileLength
        {
            get
            {
                return fileLen;
            }

            set
            {
                fileLen = value;
            }
        }

        public bool Zipped
        {
            get
            {
                return zipped;
            }

            set
            {
                zipped = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        public bool Delete
        {
            get
            {
                return toDel;
            }

            set
            {
                toDel = value;
            }
        }

        public bool IsScript
        {
            get
            {
                return isScript;
            }

            set
            {
                isScript = value;
            }
        }

        public byte[] FileHash { get; set; }

        public DocumentContentType? FileType { get; set; }

        private string encodeContentType()
        {
            // Puts the numeric enum value between two markers, so a FileType of 3 gives "//3//".
            return string.Format("{1}{0}{1}", (int)FileType.Value, CONTENT_FIX);
        }

        private string decodeContentType(string s)
        {
            // The string comes back unchanged if it is null or empty, lacks the leading marker, or
            // is shorter than five characters, which is too short for two markers and one digit.
            if (string.IsNullOrEmpty(s) || !s.StartsWith(CONTENT_FIX) || s.Length < CONTENT_FIX.Length * 2 + 1)
            {
                return s;
            }
            var x = s.Substring(CONTENT_FIX.Length);
            var index = x.IndexOf(CONTENT_FIX);
            if (index == -1)
            {
                return s;
            }

            var ft = -1;
            // A name that only starts with "//" and has no number before the next marker, such as
            // "//a//b", is returned whole, and FileType stays unset.
            if (!int.TryParse(x.Substring(0, index), out ft))
            {
                return s;
            }

            FileType = (DocumentContentType)ft;
            // For "//3//report.pdf", x is "3//report.pdf" and index is 1, so FileType becomes 3
            // and "report.pdf" is returned.
            return x.Substring(index + CONTENT_FIX.Length);
        }

        public FileMetadata()
        {
            type = ItemDataType.FILE;
        }

        public FileMetadata(String name, int len) : this()
        {
            this.Name = name;
            // Zipped comes only from a case-sensitive ".zip" suffix, and a null name throws here.
            this.Zipped = name.EndsWith(".zip");
            this.FileLength = len;
        }

        public FileMetadata(System.IO.BinaryReader reader) : this()
        {
            // No type tag is read here, so the stream must already be past the byte that toStream
            // writes first. The field order must stay in step with toStream.
            zipped = reader.ReadBoolean();
            toDel = reader.ReadBoolean();
            isScript = reader.ReadBoolean();
            fileLen = reader.ReadInt32();
            name = readString(reader);
            name = decodeContentType(name);
            // A zero length byte means there is no hash, and FileHash stays null.
            byte i = reader.ReadByte();
            if (i > 0)
            {
                FileHash = reader.ReadBytes(i);
            }
        }

        /// <summary>
        /// FileHash and FileType are not copied, so both stay null after the conversion.
        /// </summary>
        public FileMetadata(Ralmetra.Core.Comm.Data.Deprecated.Version_5.Metadata.FileMetadata old) : this()
        {
            this.Delete = old.Delete;
            this.FileLength = old.FileLength;
            this.IsScript = old.IsScript;
            this.Name = old.Name;
            this.Zipped = old.Zipped;
        }

        /// <summary>
        /// Virtual so that UserFileMetadata can write its own full record layout. The writer is
        /// flushed after each record.
        /// </summary>
        public virtual void toStream(System.IO.BinaryWriter writer)
        {
            writer.Write((byte)type);

            writer.Write(zipped);
            writer.Write(toDel);
            writer.Write(isScript);
            writer.Write(fileLen);

            if (FileType.HasValue)
            {
                writeString(writer, encodeContentType() + name);
            }
            else
            {
                writeString(writer, name);
            }

            byte i = FileHash != null ? (byte)FileHash.Length : (byte)0;
            writer.Write(i);
            if (i > 0)
            {
                writer.Write(FileHash);
            }
            writer.Flush();
        }
    }
}
