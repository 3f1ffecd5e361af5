namespace Daltevan.DownloadManager
{
    /// <summary>
    /// A waiting item was taken out of the queue before its download began.
    /// </summary>
    public class DownloadManagerQueueItemRemovedEventArgs<T> : DownloadManagerItemEventArgs<T> where T : IDownloadItem
    {
        public DownloadManagerQueueItemRemovedEventArgs(T downloadItem) : base(downloadItem)
        {
        }
    }
}
