using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Extensions;

namespace Ralmetra.Mobile.Sync.Connection;

/// <summary>
/// The core connection of the app (SSL, host and port from the platform), which also reads the
/// content metadata of a publication the library holds.
/// </summary>
public class ExtendedCoreConnection : SslCoreWrapper, IExtendedCoreConnection
{
    public ExtendedCoreConnection(string host, int port) : base(host, port)
    {
    }

    public ExtendedCoreConnection(string host, int port, string url) : base(host, port, url)
    {
    }

    /// <summary>
    /// Asks for the whole first part of the publication's current version and reads the metadata
    /// block at its start.
    /// </summary>
    public DocMetadata RetrieveDocumentContentMeta(IPublication publication)
    {
        var partsRequest = new DocPartsRequest
        {
            DocumentId = publication.RemoteId,
            RequestedVersion = publication.Version,
            CurrentVersion = -1,
            GetMiniature = false,
            MetadataOnly = false
        };
        partsRequest.AddWholePart();

        return this.ReadDocumentMeta(partsRequest);
    }
}
