namespace Daltevan.DownloadManager
{
    /// <summary>
    /// ChunkLength bytes of ChunkBuffer were read; StreamOffset is the file position of the first.
    /// </summary>
    public class FileDownloadManagerItemChunkReadEventArgs : System.EventArgs
    {
        public FileDownloadManagerItemChunkReadEventArgs(IFileDownloadItem downloadItem, byte[] chunkBuffer, int chunkLength, long streamOffset)
        {
            DownloadItem = downloadItem;
            ChunkBuffer = chunkBuffer;
            ChunkLength = chunkLength;
            StreamOffset = streamOffset;
        }

        public IFileDownloadItem DownloadItem { get; }

        public byte[] ChunkBuffer { get; }

        public int ChunkLength { get; }

        public long StreamOffset { get; }
    }
}
