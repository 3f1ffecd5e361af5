using System.IO;
using System.Linq;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    /// <summary>
    /// Item whose fields live in a SerializableMap, so fields that are missing read as defaults and
    /// new ids can be added without changing the layout.
    /// </summary>
    public sealed class UrlContentRef : AbstractItemData
    {
        enum Fields
        {
            Url = 0,
            FileName = 1,
            TotalSize = 2,
            Meta = 3,
            MetaType = 4
        }

        private readonly SerializableMap content;

        public override int Length
        {
            // Covers the map and the one-byte type tag that ToStream writes in front of it.
            get { return 1 + content.ByteLength; }
        }

        public UrlContentRef()
        {
            Type = ItemDataType.URL_CONTENT_REF;
            content = new SerializableMap();
        }

        internal UrlContentRef(BinaryReader reader)
        {
            Type = ItemDataType.URL_CONTENT_REF;
            content = new SerializableMap(reader);
        }

        public string Url
        {
            get { return content.GetString((ushort)Fields.Url); }
            set { content.PutString((ushort)Fields.Url, value); }
        }

        public string FileName
        {
            get { return content.GetString((ushort)Fields.FileName); }
            set { content.PutString((ushort)Fields.FileName, value); }
        }

        public long DownloadSize
        {
            get { return content.GetLong((ushort)Fields.TotalSize, 0); }
            set { content.PutLong((ushort)Fields.TotalSize, value); }
        }

        public FileMetadata FileMeta
        {
            get
            {
                var bytes = content.GetItem((ushort)Fields.Meta);
                if (bytes == null)
                {
                    return null;
                }

                using (var ms = new MemoryStream(bytes))
                {
                    using (var reader = new BinaryReader(ms))
                    {
                        // The stored bytes have no leading tag, which fits a constructor that
                        // starts straight at the fields; the tag is kept under its own id, and
                        // without it the item is plain file metadata.
                        switch ((ItemDataType)content.GetByte((ushort)Fields.MetaType, (byte)ItemDataType.FILE))
                        {
                            case ItemDataType.USER_FILE:
                                return new UserFileMetadata(reader);
                            case ItemDataType.PLUGIN:
                                return new PluginFileMetadata(reader);
                            default:
                                return new FileMetadata(reader);
                        }
                    }
                }
            }
            set
            {
                if (value == null)
                {
                    content.PutItem((ushort)Fields.Meta, null);
                    content.PutItem((ushort)Fields.MetaType, null);
                    return;
                }

                using (var ms = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(ms))
                    {
                        value.toStream(writer);
                        var bytes = ms.ToArray().ToList();
                        // Moves the first byte, the item type tag written by toStream, to its own
                        // id, so the stored form matches what the getter parses.
                        content.PutItem((ushort)Fields.Meta, bytes.Skip(1).ToArray());
                        content.PutByte((ushort)Fields.MetaType, bytes[0]);
                    }
                }
            }
        }

        public void ToStream(BinaryWriter writer)
        {
            writer.Write((byte)Type);
            content.ToStream(writer);

            writer.Flush();
        }
    }
}
