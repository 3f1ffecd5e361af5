using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.Sync.Download.Publication;

/// <summary>
/// The download manager of publication files; its events come through IReactiveDownloadManager.
/// </summary>
public interface IPublicationDownloadManager : IDownloadManager<PublicationDownloadItem>
{
}
