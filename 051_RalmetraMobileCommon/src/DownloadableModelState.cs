namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// Where a downloadable item (a book, an audio chapter) stands as its row shows it: not on the
    /// device, waiting in the download queue, downloading, downloaded, or failed.
    /// </summary>
    public enum DownloadableModelState
    {
        NotPresent,
        AddedToDownloadQueue,
        Progress,
        Done,
        Error
    }
}
