/*
 * Kinds of event a download manager reports: start, progress, error, finish and cancel.
 */
namespace Ralmetra.Mobile.Sync.Download;

public enum DownloadManagerEventType
{
    DownloadStarted,
    DownloadProgress,
    DownloadError,
    DownloadFinished,
    DownloadCancel
}
