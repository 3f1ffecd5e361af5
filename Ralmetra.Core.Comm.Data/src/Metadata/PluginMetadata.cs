/*
 * Plugin metadata: the document items, then the plugin class name as a UTF-8 string, the maximum
 * core version as an Int64 with -1 meaning none, and a counted list of permission records. Reading
 * and writing follow this order. Length adds the same pieces to the document length, so a block's
 * size is known before it is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public class PluginMetadata : DocMetadata
    {
        protected string pluginClass;
        protected List<PluginPermissionMeta> permissions = new List<PluginPermissionMeta>();

        public string PluginClassName
        {
            get
            {
                return this.pluginClass;
            }
            set
            {
                this.pluginClass = value;
            }
        }

        /// <summary>
        /// Null is written as -1, and -1 on read leaves it null, so an explicit value of -1 comes
        /// back as null.
        /// </summary>
        public long? MaxCoreVersion { get; set; }

        public PluginPermissionMeta[] Permissions
        {
            get { return permissions.ToArray(); }
        }

        public override int Length
        {
            get
            {
                // Example: no items, class name "Ab" and one permission give 8 + 16 + 2 + 8 = 34,
                // which matches the header, string, version, count and permission bytes that write
                // produces.
                int permsLen = 0;
                foreach (PluginPermissionMeta ppm in permissions)
                {
                    permsLen += ppm.Length;
                }
                // The 16 is the 4-byte string length prefix plus the 8-byte max core version plus the
                // 4-byte permission count.
                return base.Length + 16 + (pluginClass != null ? Encoding.UTF8.GetByteCount(pluginClass) : 0) + permsLen;
            }
        }

        /// <summary>
        /// PluginMetadata ctor
        /// </summary>
        public PluginMetadata()
        {
            MetaType = 1;
        }

        /// <summary>
        /// Only this constructor sets a protocol version; the parameterless one leaves it at 0.
        /// </summary>
        public PluginMetadata(int protocolVer)
        {
            MetaType = 1;
            protocolVersion = protocolVer;
        }

        internal PluginMetadata(BinaryReader reader, int protocolVer) : base(reader, protocolVer) { MetaType = 1; }

        /// <summary>
        /// Add plugin permission metadata
        /// </summary>
        /// <param name="pm"></param>
        public void addPermissionMeta(PluginPermissionMeta pm)
        {
            permissions.Add(pm);
        }

        /// <summary>
        /// While this runs from the base constructor, the item-count increment in addItem is still
        /// disabled, so ItemCount keeps the value read from the header.
        /// </summary>
        protected override void readSubclassData(BinaryReader reader)
        {
            for (int i = 0; i < ItemCount; i++)
            {
                addItem(AbstractItemData.Read(reader, protocolVersion));
            }

            pluginClass = readString(reader);

            // -1 marks an absent maximum version.
            var maxCoreVersion = reader.ReadInt64();
            if (maxCoreVersion != -1)
            {
                MaxCoreVersion = maxCoreVersion;
            }

            int permsCount = reader.ReadInt32();
            for (int i = 0; i < permsCount; i++)
            {
                permissions.Add(new PluginPermissionMeta(reader));
            }
        }

        protected override void writeSubclassData(BinaryWriter writer)
        {
            base.writeSubclassData(writer);
            writeString(writer, pluginClass);

            if (MaxCoreVersion != null)
            {
                writer.Write((long)MaxCoreVersion);
            }
            else
            {
                writer.Write(-1L);
            }

            writer.Write(permissions.Count);
            foreach (PluginPermissionMeta ppm in permissions)
            {
                ppm.toStream(writer);
            }
        }

        /// <summary>
        /// Unlike the helpers in AbstractItemData, a count of 0 reads back as an empty string, not
        /// null, so a null class name written by writeString returns as "".
        /// </summary>
        protected string readString(BinaryReader reader)
        {
            int len = reader.ReadInt32();
            byte[] data = readBlock(reader, len);
            return Encoding.UTF8.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// Reads in pieces of at most 81920 bytes; a stream that ends early yields fewer bytes than
        /// the count.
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
        /// Null writes a count of 0; an empty string also writes 0 and no bytes.
        /// </summary>
        protected void writeString(BinaryWriter writer, string s)
        {
            if (s == null)
            {
                writer.Write(0);
                return;
            }
            int bytesCount = Encoding.UTF8.GetByteCount(s);
            writer.Write(bytesCount);
            byte[] data = Encoding.UTF8.GetBytes(s);
            writer.Write(data, 0, bytesCount);
        }
    }
}
