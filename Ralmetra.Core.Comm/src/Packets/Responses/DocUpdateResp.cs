using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries the update of a document: the compression mode, then the data.
    /// </summary>
    public class DocUpdateResp : AbstractStreamResponse
    {
        public DocUpdateResp()
        {
            Type = (short)Enums.Commands.DOC_UPD_OK;
        }

        internal DocUpdateResp(BinaryReader reader) : base(reader)
        {
        }
    }
}
