using Ralmetra.Kindle.Sync.Errors;

namespace Ralmetra.Kindle.Sync.Download.Publication;

/// <summary>
/// Kindle publication download service
/// </summary>
public interface IKindlePublicationDownloadService : IKindleReactiveDownloadService<
    KindlePublicationDownloadError, KindlePublicationDownloadItem>, IDisposable
{
    /// <summary>
    /// Request publication download
    /// </summary>
    /// <param name="remoteId">Downloading publication remote id</param>
    bool RequestDownload(long remoteId);

    /// <summary>
    /// Stop downloading
    /// </summary>
    Task StopDownload();
}
