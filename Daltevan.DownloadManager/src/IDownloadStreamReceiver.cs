using System.IO;
using System.Threading.Tasks;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// Opens the stream of one item. After ReceiveStream, StartOffset is the position in the file
    /// the stream starts at and ContentLength the full size of the file; null when not known.
    /// </summary>
    public interface IDownloadStreamReceiver<in T> where T : IDownloadItem
    {
        long? ContentLength { get; }

        long? StartOffset { get; }

        Task<Stream> ReceiveStream(T source);
    }
}
