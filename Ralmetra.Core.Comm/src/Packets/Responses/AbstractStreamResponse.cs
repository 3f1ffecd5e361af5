using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Response whose body is a compression-mode byte followed by a data stream that runs to the
    /// end of the packet. Length counts the mode byte and the data.
    /// </summary>
    public abstract class AbstractStreamResponse : Packet
    {
        protected byte compressionMode = (byte)Enums.Compression.NO_COMPRESSION;
        protected Stream dataStream;

        public byte CompressionMode
        {
            get { return compressionMode; }
            set { compressionMode = value; }
        }

        /// <summary>
        /// Setting the data makes Length the mode byte plus the data's length.
        /// </summary>
        public Stream DataStream
        {
            get { return dataStream; }
            set
            {
                dataStream = value;
                len = (uint)(1 + value.Length);
            }
        }

        public uint StreamLength
        {
            get { return len - 1; }
        }

        protected AbstractStreamResponse() { }

        /// <summary>
        /// Reads the mode byte and keeps the reader's stream as the data; the header length,
        /// copied in afterwards, tells how much of it belongs to this packet.
        /// </summary>
        protected AbstractStreamResponse(BinaryReader reader)
        {
            compressionMode = reader.ReadByte();
            dataStream = reader.BaseStream;
        }

        protected void writeDataStream(BinaryWriter writer)
        {
            writer.Flush();
            dataStream.CopyTo(writer.BaseStream);
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(compressionMode);
            writeDataStream(writer);
            writer.Flush();
        }
    }
}
