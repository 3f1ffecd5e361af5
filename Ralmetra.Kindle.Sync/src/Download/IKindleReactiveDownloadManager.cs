using Daltevan.DownloadManager;

namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// Kindle reactive download manager
/// </summary>
public interface IKindleReactiveDownloadManager<T> : IDownloadManager<T>
    where T : KindleDownloadItem
{
    /// <summary>
    /// Downloading events stream
    /// </summary>
    IObservable<KindleDownloadManagerEvent<T>> DownloadEventsStream { get; }
}
