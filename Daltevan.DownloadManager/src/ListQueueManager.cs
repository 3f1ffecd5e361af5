using System.Collections.Generic;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// First in, first out; EnqueueOnTop puts an item before all others.
    /// </summary>
    public class ListQueueManager<T> : IQueueManager<T> where T : IDownloadItem
    {
        protected readonly List<T> _items = new List<T>();

        public virtual bool Enqueue(T item)
        {
            if (_items.Contains(item))
            {
                return false;
            }

            _items.Add(item);
            return true;
        }

        public bool EnqueueOnTop(T item)
        {
            _items.Remove(item);
            _items.Insert(0, item);
            return true;
        }

        public bool TryDequeue(out T item)
        {
            if (_items.Count == 0)
            {
                item = default;
                return false;
            }

            item = _items[0];
            _items.RemoveAt(0);
            return true;
        }

        public bool Remove(T item) => _items.Remove(item);

        public bool Contains(T item) => _items.Contains(item);

        public void Clear() => _items.Clear();

        public IReadOnlyList<T> Items => _items.ToArray();
    }
}
