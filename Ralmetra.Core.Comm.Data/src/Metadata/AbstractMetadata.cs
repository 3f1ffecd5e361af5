/*
 * Base for metadata blocks: a header of two Int32 values, the type code and the item count,
 * followed by subclass data. On write both header values go out. On read only the item count is
 * read, because MetadataReader has already consumed the type code to choose the subclass. The
 * reading constructor stores the protocol version before calling fromStream so the subclass reader
 * can use it.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public abstract class AbstractMetadata
    {
        protected abstract void readSubclassData(BinaryReader reader);
        protected abstract void writeSubclassData(BinaryWriter writer);

        private int metaType;
        private int itemCount = 0;
        protected int protocolVersion;

        public int MetaType
        {
            get
            {
                return metaType;
            }

            set
            {
                metaType = value;
            }
        }

        /// <summary>
        /// Size of the two Int32 header values; subclasses add their own data on top.
        /// </summary>
        public virtual int Length
        {
            get { return 8; }
        }

        public int ItemCount
        {
            get { return itemCount; }
            set { itemCount = value; }
        }

        internal AbstractMetadata() { }

        /// <summary>
        /// fromStream calls the subclass's readSubclassData from inside this constructor, before
        /// any derived constructor body runs; only derived field initializers have run by then.
        /// </summary>
        public AbstractMetadata(BinaryReader input, int pv)
        {
            this.protocolVersion = pv;
            fromStream(input);
        }

        /// <summary>
        /// The writer is flushed but not disposed, so the caller's stream stays open.
        /// </summary>
        public void write(Stream output)
        {
            BinaryWriter writer = new BinaryWriter(output);

            writerHeader(writer);
            writeSubclassData(writer);

            writer.Flush();
        }

        protected void fromStream(BinaryReader reader)
        {
            readHeader(reader);
            readSubclassData(reader);
        }

        protected virtual void readHeader(BinaryReader reader)
        {
            itemCount = reader.ReadInt32();
        }

        protected virtual void writerHeader(BinaryWriter writer)
        {
            writer.Write(metaType);
            writer.Write(itemCount);
        }
    }
}
