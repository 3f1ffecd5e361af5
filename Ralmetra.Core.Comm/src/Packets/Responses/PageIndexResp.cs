using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Carries the page index of a document: the compression mode, then the data.
    /// </summary>
    public class PageIndexResp : AbstractStreamResponse
    {
        public PageIndexResp()
        {
            Type = (short)Enums.Commands.PAGE_INDEX_OK;
        }

        internal PageIndexResp(BinaryReader reader) : base(reader)
        {
        }
    }
}
