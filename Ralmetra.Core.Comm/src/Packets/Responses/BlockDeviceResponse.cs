using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// The server's confirmation that a device was blocked.
    /// </summary>
    public sealed class BlockDeviceResponse : AbstractDictionaryPacket
    {
        public BlockDeviceResponse()
        {
            Type = (short)Enums.Commands.BLOCK_DEVICE;
        }

        internal BlockDeviceResponse(BinaryReader reader) : base(reader)
        {
        }
    }
}
