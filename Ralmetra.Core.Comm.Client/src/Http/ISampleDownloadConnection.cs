/*
 * Contract for fetching one document's content stream by id, version and device.
 */
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Packets.Responses;

namespace Ralmetra.Core.Comm.Client.Http
{
    public interface ISampleDownloadConnection
    {
        DocResp GetDocumentStream(long id, long version, long dev, DocumentContentType type);
    }
}
