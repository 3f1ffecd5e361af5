/*
 * Provides a size-bounded cache keyed by non-empty strings that evicts the least recently used
 * entries first. ByteLimitCache keeps a dictionary of items, a list ordering keys from least to
 * most recently used, and a running total of item sizes, all changed under a lock on the
 * dictionary. Subclasses define what an item's size is. Get and Put move a key to the end of the
 * list, and Put evicts from the front once the total passes the limit.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Core.Epub.Reader
{
    public abstract class ByteLimitCache<T>
    {
        private readonly Dictionary<string, T> cache = new Dictionary<string, T>();
        private readonly List<string> removeOrder = new List<string>();
        /// <summary>
        /// Default cap, in the units GetItemSize returns, when the parameterless constructor is
        /// used.
        /// </summary>
        private int limit = 524288;
        private int currSize = 0;

        public ByteLimitCache()
        {
        }

        public ByteLimitCache(int limit)
        {
            if (limit <= 0)
                throw new ArgumentOutOfRangeException();
            this.limit = limit;
        }

        public T Get(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException();

            lock (cache)
            {
                // A miss returns default(T) and leaves the order unchanged.
                if (!cache.ContainsKey(id))
                    return default(T);

                removeOrder.Remove(id);
                removeOrder.Add(id);

                return cache[id];
            }
        }

        public void Put(string id, T item)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException();

            lock (this.cache)
            {
                // Replacing an existing id subtracts the old item's size first, so the total
                // counts each id once.
                if (this.cache.ContainsKey(id))
                    currSize -= this.GetItemSize(this.cache[id]);
                removeOrder.Remove(id);
                removeOrder.Add(id);
                this.cache[id] = item;
                currSize += this.GetItemSize(item);

                // At exactly the limit nothing is evicted.
                if (currSize < limit)
                    return;

                int istToRemove = 0;
                // Evicts the oldest entries first, never the id just stored, and stops when one
                // entry is left, so a single item larger than the limit stays. Example: with limit
                // 100 holding A(60) and B(30), putting C(40) gives 130; evicting A leaves 70.
                while (currSize > limit && removeOrder.Count > 1)
                {
                    var toRemove = removeOrder[istToRemove];
                    if (toRemove == id)
                    {
                        istToRemove++;
                        continue;
                    }

                    currSize -= GetItemSize(this.cache[toRemove]);
                    this.cache.Remove(toRemove);
                    removeOrder.RemoveAt(istToRemove);
                }
            }
        }

        public void Remove(string key)
        {
            lock (this.cache)
            {
                if (!this.cache.ContainsKey(key))
                    return;
                currSize -= this.GetItemSize(this.cache[key]);
                this.cache.Remove(key);
                removeOrder.Remove(key);
            }
        }

        public void Clear()
        {
            lock (cache)
            {
                cache.Clear();
                removeOrder.Clear();
                currSize = 0;
            }
        }

        protected abstract int GetItemSize(T item);
    }

    public class StringByteLimitCache : ByteLimitCache<string>
    {
        public StringByteLimitCache()
        {
        }

        public StringByteLimitCache(int limit) : base(limit)
        {
        }

        protected override int GetItemSize(string item)
        {
            // Null counts as zero; the size is the UTF-16 character count, not the encoded byte
            // count.
            if (item == null)
                return 0;

            return item.Length;
        }
    }

    public class ByteArrayLimitCache : ByteLimitCache<byte[]>
    {
        public ByteArrayLimitCache()
        {
        }

        public ByteArrayLimitCache(int limit) : base(limit)
        {
        }

        protected override int GetItemSize(byte[] item)
        {
            if (item == null)
                return 0;

            return item.Length;
        }
    }
}
