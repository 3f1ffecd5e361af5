using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries the plugin list as raw bytes.
    /// </summary>
    public class PluginListResp : AbstractRawDataResponse
    {
        public PluginListResp()
        {
            Type = (short)Enums.Commands.LIST_PLUGINS_OK;
        }

        internal PluginListResp(BinaryReader reader, uint length) : base(reader, length)
        {
        }
    }
}
