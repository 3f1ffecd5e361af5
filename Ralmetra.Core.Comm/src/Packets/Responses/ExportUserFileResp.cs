using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// The id under which the server stored an uploaded user file.
    /// </summary>
    public class ExportUserFileResp : Packet
    {
        public int ItemId { get; set; }

        public ExportUserFileResp()
        {
            Length = 4;
            Type = (short)Enums.Commands.EXPORT_USER_FILE_OK;
        }

        internal ExportUserFileResp(BinaryReader reader)
        {
            ItemId = reader.ReadInt32();
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(ItemId);
            writer.Flush();
        }
    }
}
