using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries a plugin update: the compression mode, then the data.
    /// </summary>
    public class PluginUpdateResp : AbstractStreamResponse
    {
        public PluginUpdateResp()
        {
            Type = (short)Enums.Commands.GET_PLUGIN_UPD_OK;
        }

        internal PluginUpdateResp(BinaryReader reader) : base(reader)
        {
        }
    }
}
