using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Answer to an activation before the unlimited protocol: the id given to the device.
    /// </summary>
    public class ActivateResponse : Packet
    {
        public long DeviceId { get; set; }

        public ActivateResponse()
        {
            Length = 8;
            Type = (short)Enums.Commands.ACTIVATE_OK;
        }

        internal ActivateResponse(BinaryReader reader)
        {
            DeviceId = reader.ReadInt64();
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(DeviceId);
            writer.Flush();
        }
    }
}
