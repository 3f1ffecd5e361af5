/*
 * A plugin permission stored as two Int32 values, type then level, always 8 bytes; fromStream and
 * toStream use the same order.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public class PluginPermissionMeta
    {
        int type;
        int lvl;

        public int Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public int Level
        {
            get
            {
                return lvl;
            }
            set
            {
                lvl = value;
            }
        }

        /// <summary>
        /// Fixed at 8 because both fields are Int32.
        /// </summary>
        public int Length
        {
            get { return 8; }
        }

        public PluginPermissionMeta()
        {
        }

        public PluginPermissionMeta(BinaryReader reader)
        {
            fromStream(reader);
        }

        protected void fromStream(BinaryReader reader)
        {
            type = reader.ReadInt32();
            lvl = reader.ReadInt32();
        }

        public void toStream(BinaryWriter writer)
        {
            writer.Write(type);
            writer.Write(lvl);
        }
    }
}
