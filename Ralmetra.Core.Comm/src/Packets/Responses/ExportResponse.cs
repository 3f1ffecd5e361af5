using System.IO;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// The server's answer to an export: the book items it sends back.
    /// </summary>
    public class ExportResponse : AbstractSyncItemsResponse<AbstractBookSyncItem>
    {
        public ExportResponse()
        {
            Type = (short)Enums.Commands.EXPORT_REQ_OK;
        }

        internal ExportResponse(BinaryReader reader, bool supportDictionaryInSyncItems) : base(reader, supportDictionaryInSyncItems)
        {
        }
    }
}
