namespace Daltevan.DownloadManager.Enums
{
    /// <summary>
    /// Where an item stands in its download.
    /// </summary>
    public enum DownloadStatusEnum
    {
        Downloading
    }
}
