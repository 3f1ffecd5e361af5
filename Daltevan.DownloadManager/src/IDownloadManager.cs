using System.Collections.Generic;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// A queue of downloads worked one at a time while started. The queue holds the item being
    /// downloaded first, then the waiting ones.
    /// </summary>
    public interface IDownloadManager<T> where T : IDownloadItem
    {
        bool IsStarted { get; }

        void Start();

        /// <summary>
        /// Cancels the running download; waiting items stay queued for the next Start.
        /// </summary>
        void Stop();

        /// <summary>
        /// False when an equal item is already queued.
        /// </summary>
        bool Enqueue(T downloadItem);

        void EnqueueOnTop(T downloadItem);

        IEnumerable<T> GetQueue();

        bool HasItemInQueue(T downloadItem);

        /// <summary>
        /// The running item is cancelled, a waiting one is taken out.
        /// </summary>
        void RemoveFromQueue(T downloadItem);

        void RemoveAllFromQueue(IEnumerable<T> downloadItems);

        void ClearQueue();

        /// <summary>
        /// Blocks until nothing is queued or downloading.
        /// </summary>
        void WaitForEmptyQueue();
    }
}
