using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Daltevan.DownloadManager;
using Ralmetra.Kindle.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Download.Publication;

/// <summary>
/// Opens the server's copy of a Kindle publication (GET of the item's address) through the Kindle
/// remote stream handler. A part already on disk is continued: the request asks for the bytes after
/// it, and StartOffset says where the answer starts (0 when the server sends the whole file).
/// ContentLength is the full size of the file.
/// </summary>
public class KindlePublicationStreamReceiver : IDownloadStreamReceiver<KindlePublicationDownloadItem>
{
    private readonly IKindleHttpHandlerFactory _httpHandlerFactory;
    private readonly IKindleExtendedStorageManager _storageManager;

    public KindlePublicationStreamReceiver()
    {
        _httpHandlerFactory = IoCContainer.Instance.Resolve<IKindleHttpHandlerFactory>();
        _storageManager = IoCContainer.Instance.Resolve<IKindleExtendedStorageManager>();
    }

    public long? ContentLength { get; private set; }

    public long? StartOffset { get; private set; }

    public async Task<Stream> ReceiveStream(KindlePublicationDownloadItem source)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));

        long onDisk = _storageManager.FileExists(source.DestinationFileName) ? _storageManager.FileSize(source.DestinationFileName) : 0;
        var request = new HttpRequestMessage(HttpMethod.Get, source.SourceUri);
        if (onDisk > 0 && onDisk < source.UrlInfo.DownloadSize)
        {
            request.Headers.Range = new RangeHeaderValue(onDisk, null);
        }

        var client = new HttpClient(_httpHandlerFactory.CreateKindleRemoteStreamHandler());
        var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();

        bool continued = response.StatusCode == HttpStatusCode.PartialContent;
        StartOffset = continued ? onDisk : 0;
        ContentLength = continued
            ? response.Content.Headers.ContentRange?.Length ?? source.UrlInfo.DownloadSize
            : response.Content.Headers.ContentLength ?? source.UrlInfo.DownloadSize;
        return await response.Content.ReadAsStreamAsync();
    }
}
