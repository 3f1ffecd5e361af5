using Daltevan.DownloadManager;
using Ralmetra.Mobile.Common;

namespace Ralmetra.Mobile.Sync.Download.Publication;

/// <summary>
/// Opens the server's copy of a publication file, continuing a part already on disk; the full size
/// is the one the content link gives.
/// </summary>
public class PublicationStreamReceiver : HttpResumingStreamReceiver<PublicationDownloadItem>
{
    private static readonly Lazy<HttpClient> LazyClient = new(() => HttpHandlerFactory.CreateClient(HttpHandlerKind.Download));

    private readonly IExtendedStorageManager _storageManager;

    public PublicationStreamReceiver(IExtendedStorageManager storageManager)
    {
        _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
    }

    protected override IStorageManager Storage => _storageManager;

    protected override HttpClient Client => LazyClient.Value;

    protected override long FullSize(PublicationDownloadItem source) => source.UrlInfo.DownloadSize;
}
