namespace Daltevan.DownloadManager
{
    public class DownloadManagerItemEventArgs<T> : System.EventArgs where T : IDownloadItem
    {
        public DownloadManagerItemEventArgs(T downloadItem)
        {
            DownloadItem = downloadItem;
        }

        public T DownloadItem { get; }
    }
}
