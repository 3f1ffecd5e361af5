using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Response whose whole body, as long as the header says, is kept as raw bytes.
    /// </summary>
    public abstract class AbstractRawDataResponse : Packet
    {
        private byte[] rawData = new byte[0];

        public byte[] RawData
        {
            get { return rawData; }
            set { rawData = value ?? new byte[0]; }
        }

        public override uint Length
        {
            get { return (uint)rawData.Length; }
        }

        protected AbstractRawDataResponse() { }

        protected AbstractRawDataResponse(BinaryReader reader, uint length)
        {
            rawData = reader.ReadBytes((int)length);
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(rawData);
            writer.Flush();
        }
    }
}
