using System.Collections.Generic;

namespace Ralmetra.Core.Comm
{
    /// <summary>
    /// A dictionary that keeps at most Capacity entries; adding a new key beyond that drops the
    /// entry that was added first.
    /// </summary>
    public class LimitedSizeDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> entries = new Dictionary<TKey, TValue>();
        private readonly Queue<TKey> order = new Queue<TKey>();

        public int Capacity { get; private set; }

        public LimitedSizeDictionary(int capacity)
        {
            Capacity = capacity;
        }

        public bool ContainsKey(TKey key)
        {
            return entries.ContainsKey(key);
        }

        public TValue this[TKey key]
        {
            get { return entries[key]; }
            set
            {
                if (!entries.ContainsKey(key))
                {
                    Add(key, value);
                    return;
                }
                entries[key] = value;
            }
        }

        public void Add(TKey key, TValue value)
        {
            entries.Add(key, value);
            order.Enqueue(key);
            while (order.Count > Capacity)
            {
                entries.Remove(order.Dequeue());
            }
        }
    }
}
