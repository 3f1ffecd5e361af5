namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// Kindle download manager event types
/// </summary>
public enum KindleDownloadManagerEventType
{
    /// <summary>
    /// Download started
    /// </summary>
    DownloadStarted,

    /// <summary>
    /// Progress event
    /// </summary>
    DownloadProgress,

    /// <summary>
    /// Error during download
    /// </summary>
    DownloadError,

    /// <summary>
    /// Finished downloading
    /// </summary>
    DownloadFinished,
    
    /// <summary>
    /// Cancel downloading
    /// </summary>
    DownloadCancel,
}
