/*
 * File metadata for a plugin file, which appends a one-byte file type and an Int32 plugin type
 * after the fields written by FileMetadata. The reading constructor reads the base fields first
 * and then these two, the same order toStream writes them.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public class PluginFileMetadata : FileMetadata
    {
        protected PluginFileType fileType;
        protected int pluginType;

        public override int Length
        {
            get
            {
                // Length adds the enum byte and the 4-byte plugin type, matching toStream.
                return base.Length + 1 + 4; //(enum byte + int32 plugin type)
            }
        }

        public PluginFileType FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }

        public int PluginType
        {
            get
            {
                return pluginType;
            }
            set
            {
                pluginType = value;
            }
        }

        public PluginFileMetadata()
        {
            type = ItemDataType.PLUGIN;
        }

        public PluginFileMetadata(BinaryReader reader) : base(reader)
        {
            this.fileType = (PluginFileType)reader.ReadByte();
            this.pluginType = reader.ReadInt32();
            // Set after the base constructor has run, so it replaces whatever type that
            // constructor assigned.
            this.type = ItemDataType.PLUGIN;
        }

        public override void toStream(BinaryWriter writer)
        {
            base.toStream(writer);
            writer.Write((byte)fileType);
            writer.Write(pluginType);
        }
    }
}
