using System.Collections.Generic;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// Larger priority first, first in first out among equal priorities. EnqueueOnTop puts an item
    /// before all others whatever its priority.
    /// </summary>
    public class PriorityQueueManager<T, TPriority> : ListQueueManager<T> where T : IPriorityDownloadItem<TPriority>
    {
        private readonly IComparer<TPriority> _comparer = Comparer<TPriority>.Default;

        public override bool Enqueue(T item)
        {
            if (_items.Contains(item))
            {
                return false;
            }

            var index = _items.FindIndex(x => _comparer.Compare(x.Priority, item.Priority) < 0);
            _items.Insert(index < 0 ? _items.Count : index, item);
            return true;
        }
    }
}
