using System.IO;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// The items an import asked for.
    /// </summary>
    public class ImportResp : AbstractSyncItemsResponse<AbstractSyncItem>
    {
        public ImportResp()
        {
            Type = (short)Enums.Commands.IMPORT_REQ_OK;
        }

        internal ImportResp(BinaryReader reader, bool supportDictionaryInSyncItems) : base(reader, supportDictionaryInSyncItems)
        {
        }
    }
}
