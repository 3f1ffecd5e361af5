namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// Where a downloadable item shown on screen stands (IDownloadableModel.State): a shelf
    /// publication's download button (016 DroidDownloadStateButton) shows Unknown to Failed; an
    /// audiobook chapter (AudioChapterModel) goes NotPresent, AddedToDownloadQueue, Progress, Done,
    /// or Error.
    /// </summary>
    public enum DownloadableModelState
    {
        Unknown,
        NotDownloaded,
        Queued,
        Pending,
        Paused,
        Downloaded,
        Failed,
        NotPresent,
        AddedToDownloadQueue,
        Progress,
        Done,
        Error
    }
}
