namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// Download state shown on a cover or list row: a publication's (NotDownloaded, InDownloadQueue,
    /// NotFinishedDownload, Downloaded) or an audio chapter's (NotPresent, AddedToDownloadQueue,
    /// Progress, Done, Error).
    /// </summary>
    public enum DownloadableModelState
    {
        NotDownloaded,
        InDownloadQueue,
        NotFinishedDownload,
        Downloaded,
        NotPresent,
        AddedToDownloadQueue,
        Progress,
        Done,
        Error,
    }
}
