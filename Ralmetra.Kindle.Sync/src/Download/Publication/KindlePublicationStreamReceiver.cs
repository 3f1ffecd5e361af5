using System.Net.Http;
using Daltevan.DownloadManager;
using Ralmetra.Kindle.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Download.Publication;

/// <summary>
/// Opens the server's copy of a Kindle publication (GET of the item's address) through the Kindle
/// remote stream handler, continuing a part already on disk (HttpResumingStreamReceiver); the full
/// size is the one the content link gives.
/// </summary>
public class KindlePublicationStreamReceiver : HttpResumingStreamReceiver<KindlePublicationDownloadItem>
{
    private readonly IKindleHttpHandlerFactory _httpHandlerFactory;
    private readonly IKindleExtendedStorageManager _storageManager;

    public KindlePublicationStreamReceiver()
    {
        _httpHandlerFactory = IoCContainer.Instance.Resolve<IKindleHttpHandlerFactory>();
        _storageManager = IoCContainer.Instance.Resolve<IKindleExtendedStorageManager>();
    }

    protected override IStorageManager Storage => _storageManager;

    protected override HttpClient Client => new HttpClient(_httpHandlerFactory.CreateKindleRemoteStreamHandler());

    protected override long FullSize(KindlePublicationDownloadItem source) => source.UrlInfo.DownloadSize;
}
