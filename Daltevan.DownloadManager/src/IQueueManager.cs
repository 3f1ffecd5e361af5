using System.Collections.Generic;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// The waiting items of a download manager in the order they are taken. Not thread-safe: the
    /// manager locks around it. An item equal to one already waiting is not added again.
    /// </summary>
    public interface IQueueManager<T> where T : IDownloadItem
    {
        bool Enqueue(T item);

        bool EnqueueOnTop(T item);

        bool TryDequeue(out T item);

        bool Remove(T item);

        bool Contains(T item);

        void Clear();

        IReadOnlyList<T> Items { get; }
    }
}
