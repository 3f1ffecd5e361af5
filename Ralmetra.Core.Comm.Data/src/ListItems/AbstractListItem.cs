/*
 * Serializes a document list entry as a one-byte type tag, an Int32 declared length, the id, name,
 * size, version and description, and then whatever the subclass writes. Reading runs the other
 * way. Read consumes the tag and hands the stream to the matching subclass, whose stream
 * constructor calls fromByteArray. That reads the common fields from the length onward, then the
 * subclass fields, and then compares the recomputed Length with the declared one. Strings go
 * through the UTF-16 helpers of the base serializer, so Length and the written bytes agree on
 * string sizes.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.ListItems
{
    public abstract class AbstractListItem : AbstractStringSerializer
    {
        protected long id;
        protected string name;
        protected int size;
        protected long version;
        protected string desc;

        /// <summary>
        /// Length field as read from the stream; validate compares it with the Length recomputed
        /// from the fields that were read.
        /// </summary>
        protected int expectedLen;

        public abstract long CategoryId { get; set; }
        public abstract DocumentContentType ContentType { get; set; }
        public abstract bool IsHybrid { get; set; }
        public abstract string IssueName { get; set; }
        public abstract string Publisher { get; set; }
        public abstract DateTime PublishDate { get; set; }
        public abstract bool IsDrm { get; set; }
        public abstract byte[] DrmIv { get; set; }
        public abstract byte[] DrmKey { get; set; }
        public abstract string CategoryName { get; set; }
        public abstract bool IsUnlimited { get; set; }
        public abstract int RalmetraPageCount { get; set; }
        public abstract long WordsCount { get; set; }
        public abstract bool IsLibraryUnlimited { get; set; }

        protected abstract void writeSubclassData(BinaryWriter writer);
        protected abstract void readSubclassData(BinaryReader reader);

        /// <summary>
        /// The BinaryReader is used only for the tag byte and is not disposed, so the stream stays
        /// open and the subclass constructor continues from the byte after the tag. An unknown tag
        /// throws before any further bytes are read.
        /// </summary>
        public static AbstractListItem Read(Stream input)
        {
            var br = new BinaryReader(input);
            var type = br.ReadByte();
            switch (type)
            {
                case (byte)DocType.DRM:
                    return new DrmDocumentListItem(input);
                case (byte)DocType.RAW:
                    return new DocumentListItem(input);
                case (byte)DocType.LIMITED_DOCUMENT:
                    return new UnlimitedDocumentListItem(input);
                default: throw new Exception("Unknown doc list item type:" + type);
            }
        }

        /// <summary>
        /// Builds a flag set from the four booleans; with all of them false the result is NONE, and
        /// isEpub plus isPdf give EPUB | PDF.
        /// </summary>
        public DocumentContentType GetContentType(bool isAudio, bool isEpub, bool isPdf, bool isMobi)
        {
            var type = DocumentContentType.NONE;
            if (isAudio)
                type |= DocumentContentType.AUDIO;
            if (isEpub)
                type |= DocumentContentType.EPUB;
            if (isPdf)
                type |= DocumentContentType.PDF;
            if (isMobi)
                type |= DocumentContentType.MOBI;
            return type;
        }

        public virtual long Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public virtual string Name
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

        public virtual int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public virtual long Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        public virtual string Description
        {
            get
            {
                return desc;
            }
            set
            {
                desc = value;
            }
        }

        protected internal virtual DocType DocumentType
        {
            get
            {
                return DocType.RAW;
            }
        }

        /// <summary>
        /// Counts the tag byte and the common fields but not the Int32 length prefix itself.
        /// Example: id, size and version give 8 + 4 + 8, name "ab" gives 4 + 4 UTF-16 bytes, a null
        /// description gives 4, and with the tag the total is 33. This value is written as the
        /// declared length, so writer and reader must compute it from the same fields.
        /// </summary>
        public virtual int Length
        {
            get
            {
                return 1 +
                    8 + //id
                    getEncodedStringLength(desc) + //desc
                    getEncodedStringLength(name) + //name
                    4 + //file size
                    8; //version
            }
        }

        public AbstractListItem()
        {
        }

        /// <summary>
        /// raw must start at the Int32 length field, because fromByteArray reads no tag byte.
        /// </summary>
        public AbstractListItem(byte[] raw)
        {
            var ms = new MemoryStream(raw);
            fromByteArray(ms);
        }

        protected internal AbstractListItem(Stream input)
        {
            fromByteArray(input);
        }

        /// <summary>
        /// The output begins with the tag byte that Read consumes; the writer is flushed before the
        /// buffer is copied out.
        /// </summary>
        public byte[] toByteArray()
        {
            var ms = new MemoryStream();

            using (var writer = new BinaryWriter(ms))
            {
                writeCommonData(writer);
                writeSubclassData(writer);

                writer.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The common fields are read before the subclass fields because that is the order the
        /// write methods produce. validate runs last so that Length sees every field read, and a
        /// mismatch throws.
        /// </summary>
        protected void fromByteArray(Stream ms)
        {
            var reader = new BinaryReader(ms);
            readCommonData(reader);
            readSubclassData(reader);
            validate();
        }

        protected void readCommonData(BinaryReader reader)
        {
            expectedLen = reader.ReadInt32();
            id = reader.ReadInt64();
            name = readString(reader);
            size = reader.ReadInt32();
            version = reader.ReadInt64();
            desc = readString(reader);
        }

        protected void writeCommonData(BinaryWriter writer)
        {
            // Tag, then declared length, then name before size and version, with the description
            // last; readCommonData must keep this exact order after the tag.
            writer.Write((byte)DocumentType);
            writer.Write(Length);
            writer.Write(id);
            writeString(writer, name);
            writer.Write(size);
            writer.Write(version);
            writeString(writer, desc);
        }

        protected void validate()
        {
            if (Length != expectedLen)
            {
                throw new Exception("Mismatched data item length: " + Length + " instead of " + expectedLen + " bytes");
            }
        }
    }
}
