using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries a plugin file: the compression mode, then the data.
    /// </summary>
    public class PluginDownloadResp : AbstractStreamResponse
    {
        public PluginDownloadResp()
        {
            Type = (short)Enums.Commands.DOWNLOAD_PLUGIN_OK;
        }

        internal PluginDownloadResp(BinaryReader reader) : base(reader)
        {
        }
    }
}
