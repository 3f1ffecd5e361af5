using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries a core update: the compression mode, then the data.
    /// </summary>
    public class CoreUpdateResp : AbstractStreamResponse
    {
        public CoreUpdateResp()
        {
            Type = (short)Enums.Commands.GET_CORE_UPD_OK;
        }

        internal CoreUpdateResp(BinaryReader reader) : base(reader)
        {
        }
    }
}
