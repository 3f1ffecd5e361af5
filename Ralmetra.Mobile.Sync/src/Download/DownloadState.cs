/*
 * States of a download item: queued, downloading, finished, failed or cancelled.
 */
namespace Ralmetra.Mobile.Sync.Download;

public enum DownloadState
{
    AddedToQueue,
    Downloading,
    Finished,
    DownloadError,
    DownloadCancel
}
