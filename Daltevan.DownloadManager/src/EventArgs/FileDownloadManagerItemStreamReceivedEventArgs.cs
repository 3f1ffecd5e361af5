namespace Daltevan.DownloadManager
{
    /// <summary>
    /// The item's stream is open; its first byte belongs at StreamStartOffset of the file.
    /// </summary>
    public class FileDownloadManagerItemStreamReceivedEventArgs : System.EventArgs
    {
        public FileDownloadManagerItemStreamReceivedEventArgs(IFileDownloadItem downloadItem, long streamStartOffset, long? contentLength)
        {
            DownloadItem = downloadItem;
            StreamStartOffset = streamStartOffset;
            ContentLength = contentLength;
        }

        public IFileDownloadItem DownloadItem { get; }

        public long StreamStartOffset { get; }

        public long? ContentLength { get; }
    }
}
