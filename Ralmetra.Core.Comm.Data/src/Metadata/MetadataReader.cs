/*
 * Reads the Int32 type code that opens a metadata block and builds DocMetadata for 0 or
 * PluginMetadata for 1, whose constructors read the rest; any other code throws.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public class MetadataReader
    {
        public static AbstractMetadata read(BinaryReader reader, int protocolVer)
        {
            int type = reader.ReadInt32();
            switch (type)
            {
                case 0:
                    return new DocMetadata(reader, protocolVer);
                case 1:
                    return new PluginMetadata(reader, protocolVer);
                default:
                    throw new Exception("Unknown metadata code " + type.ToString());
            }
        }
    }
}
