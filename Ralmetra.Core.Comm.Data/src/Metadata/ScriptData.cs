/*
 * Holds a database script item and moves it to and from a binary stream as a type tag, a one-byte
 * database code and the script string. The reader constructor goes through fromStream, which
 * assigns through the Script setter, so ScriptLength is recomputed from the text that was read.
 */
using Ralmetra.Core;
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public class ScriptData : AbstractItemData
    {
        private DatabaseType db;
        private int scriptLen;
        private string script;

        public ScriptData() {
            type = ItemDataType.SCRIPT;
        }

        public ScriptData(BinaryReader reader) : this()
        {
            fromStream(reader);
        }

        /// <summary>
        /// Marked obsolete as an error, so no caller can compile against it, and it throws
        /// NotSupportedException if it is reached anyway.
        /// </summary>
        [Obsolete("not supported anymore", true)]
        public ScriptData(String file) : this()
        {
            throw new NotSupportedException();
        }

        public DatabaseType Database
        {
            get
            {
                return db;
            }

            set
            {
                this.db = value;
            }
        }

        public int ScriptLength
        {
            get
            {
                return scriptLen;
            }

            set
            {
                scriptLen = value;
            }
        }

        public String Script
        {
            get
            {
                return script;
            }

            set
            {
                script = value;
                // Keeps scriptLen in step with the text, because Length is built on it.
                scriptLen = getStringBytesLen(value);
            }
        }

        public override int Length
        {
            get
            {
                // The two extra bytes are the type tag and the database code written before the
                // script.
                return scriptLen + 2;
            }
        }

        protected void fromStream(System.IO.BinaryReader reader)
        {
            // Like the other readers, this starts after the type tag and reads the database code
            // first, matching the order toStream uses.
            db = (DatabaseType)reader.ReadByte();
            this.Script = readString(reader);
        }

        public void toStream(System.IO.BinaryWriter writer)
        {
            writer.Write((byte)type);
            writer.Write((byte)db);
            writeString(writer, script);
            writer.Flush();
        }
    }
}
