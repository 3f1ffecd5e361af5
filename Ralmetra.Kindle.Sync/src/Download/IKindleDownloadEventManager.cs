namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// Kindle download event manager
/// </summary>
/// <typeparam name="T">Type of download item</typeparam>
public interface
    IKindleDownloadEventManager<T> where T : KindleDownloadItem
{
    /// <summary>
    /// Events stream
    /// </summary>
    IObservable<KindleDownloadManagerEvent<T>> EventsStream { get; }

    /// <summary>
    /// Process download started event
    /// </summary>
    void OnDownloadStarted(T source);

    /// <summary>
    /// Process download finish event
    /// </summary>
    void OnDownloadFinish(T source);

    /// <summary>
    /// Process download error event
    /// </summary>
    void OnDownloadError(T source, Exception e);

    /// <summary>
    /// Process download progress event
    /// </summary>
    void OnDownloadProgress(T source, int progress);

    /// <summary>
    /// Process download cancel event
    /// </summary>
    void OnDownloadCancel(T source);
}
