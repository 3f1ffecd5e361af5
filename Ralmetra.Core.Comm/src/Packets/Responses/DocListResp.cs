using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// The document list: an int32 item count, then the items one after another as
    /// AbstractListItem.toByteArray writes them.
    /// </summary>
    public class DocListResp : Packet
    {
        private byte[] rawData = new byte[0];

        public int DocumentCount { get; set; }

        public byte[] RawData
        {
            get { return rawData; }
            set { rawData = value ?? new byte[0]; }
        }

        public override uint Length
        {
            get { return (uint)(4 + rawData.Length); }
        }

        public DocListResp()
        {
            Type = (short)Enums.Commands.LIST_DOCS_OK;
        }

        internal DocListResp(BinaryReader reader, uint length)
        {
            DocumentCount = reader.ReadInt32();
            rawData = reader.ReadBytes((int)length - 4);
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(DocumentCount);
            writer.Write(rawData);
            writer.Flush();
        }
    }
}
