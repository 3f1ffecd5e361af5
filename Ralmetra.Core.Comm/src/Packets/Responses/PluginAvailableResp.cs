using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries the plugins available to the device as raw bytes.
    /// </summary>
    public class PluginAvailableResp : AbstractRawDataResponse
    {
        public PluginAvailableResp()
        {
            Type = (short)Enums.Commands.PLUGIN_AVAIL;
        }

        internal PluginAvailableResp(BinaryReader reader, uint length) : base(reader, length)
        {
        }
    }
}
