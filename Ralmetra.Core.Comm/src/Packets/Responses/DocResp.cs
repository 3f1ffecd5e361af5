using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries the requested document: the compression mode, then the data.
    /// </summary>
    public class DocResp : AbstractStreamResponse
    {
        public DocResp()
        {
            Type = (short)Enums.Commands.DOC_REQ_OK;
        }

        internal DocResp(BinaryReader reader) : base(reader)
        {
        }
    }
}
