namespace Daltevan.DownloadManager
{
    /// <summary>
    /// Progress in percent of the whole file; null when the size is not known.
    /// </summary>
    public class DownloadManagerItemProgressEventArgs<T> : DownloadManagerItemEventArgs<T> where T : IDownloadItem
    {
        public DownloadManagerItemProgressEventArgs(T downloadItem, int? progress) : base(downloadItem)
        {
            Progress = progress;
        }

        public int? Progress { get; }
    }
}
