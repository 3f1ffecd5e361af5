using Ralmetra.Core.Comm.Data.Metadata;
using System.IO;

namespace Ralmetra.Core.Comm.Data.Deprecated.Version_5.Metadata
{
    /// <summary>
    /// Plugin file metadata: the base fields, then a file type byte and an int plugin type.
    /// </summary>
    public class PluginFileMetadata : FileMetadata
    {
        protected PluginFileType fileType;
        protected int pluginType;
        /// <summary>
        /// Adds 1 byte for the file type and the 4-byte plugin type written by toStream.
        /// </summary>
        public override int Length {
            get
            {
                return base.Length + 1 + 4;
            }
        }
        public PluginFileType FileType { get { return fileType; } set { fileType = value; } }
        public int PluginType { get { return pluginType; } set { pluginType = value; } }

        /// <summary>
        /// Create new PluginFileMetadata
        /// </summary>
        public PluginFileMetadata()
        {
            type = ItemDataType.PLUGIN;
        }
        /// <summary>
        /// Create metadata by reading data from binary reader
        /// </summary>
        public PluginFileMetadata(BinaryReader reader) : base(reader)
        {
            // Read after the base fields and in the same order as toStream writes them.
            fileType = (PluginFileType)reader.ReadByte();
            pluginType = reader.ReadInt32();
            type = ItemDataType.PLUGIN;
        }
        public override void toStream(BinaryWriter writer)
        {
            base.toStream(writer);
            writer.Write((byte)fileType);
            writer.Write(pluginType);
        }
    }
}
