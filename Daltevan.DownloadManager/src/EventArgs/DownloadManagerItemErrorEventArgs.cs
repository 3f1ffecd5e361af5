using System;

namespace Daltevan.DownloadManager
{
    public class DownloadManagerItemErrorEventArgs<T> : DownloadManagerItemEventArgs<T> where T : IDownloadItem
    {
        public DownloadManagerItemErrorEventArgs(T downloadItem, Exception error) : base(downloadItem)
        {
            Error = error;
        }

        public Exception Error { get; }
    }
}
