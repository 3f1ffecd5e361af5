namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// Kindle download state
/// </summary>
public enum KindleDownloadState
{
    /// <summary>
    /// Item adding to queue
    /// </summary>
    AddedToQueue,

    /// <summary>
    /// Processing download
    /// </summary>
    Downloading,

    /// <summary>
    /// Success download
    /// </summary>
    Finished,

    /// <summary>
    /// Error occurs during downloading
    /// </summary>
    DownloadError,

    /// <summary>
    /// Download was canceled
    /// </summary>
    DownloadCancel
}
