namespace Daltevan.DownloadManager
{
    /// <summary>
    /// An item whose bytes end up in a file.
    /// </summary>
    public interface IFileDownloadItem : IDownloadItem
    {
        string DestinationFileName { get; }
    }
}
