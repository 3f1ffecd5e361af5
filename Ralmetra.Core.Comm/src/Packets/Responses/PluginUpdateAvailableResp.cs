using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries the plugin updates the server offers as raw bytes.
    /// </summary>
    public class PluginUpdateAvailableResp : AbstractRawDataResponse
    {
        public PluginUpdateAvailableResp()
        {
            Type = (short)Enums.Commands.PLUGIN_UPD_AVAIL;
        }

        internal PluginUpdateAvailableResp(BinaryReader reader, uint length) : base(reader, length)
        {
        }
    }
}
