/*
 * Receives download lifecycle callbacks for items of type T and exposes them as
 * DownloadManagerEvent values on EventsStream; progress is passed as an int.
 */
using System;

namespace Ralmetra.Mobile.Sync.Download;

public interface IDownloadEventManager<T> where T : DownloadItem
{
    IObservable<DownloadManagerEvent<T>> EventsStream { get; }

    void OnDownloadStarted(T source);

    void OnDownloadFinish(T source);

    void OnDownloadError(T source, Exception e);

    void OnDownloadProgress(T source, int progress);

    void OnDownloadCancel(T source);
}
