/*
 * Keeps string-keyed items under a total size that subclasses define through GetItemSize. When a
 * Put pushes the total past the limit, the least recently used entries are evicted. Get and Put
 * both move a key to the end of removeOrder, so the front of that list holds the oldest use. Get,
 * Put, Remove and Clear each lock on the dictionary while touching the collections.
 */
using System.Collections.Generic;
using System;

namespace Ralmetra.Core.Epub.Reader
{
    public abstract class ByteLimitCache<T>
    {
        private readonly Dictionary<string, T> cache = new Dictionary<string, T>();
        /// <summary>
        /// Keys ordered from least to most recently used, mirroring the dictionary's keys.
        /// </summary>
        private readonly List<string> removeOrder = new List<string>();
        private int limit, currSize;
        
        /// <summary>
        /// The default limit is 524 288 units, in whatever unit the subclass's GetItemSize returns.
        /// </summary>
        public ByteLimitCache() : this(512 * 1024) // 512 kB
        {
        }
        
        public ByteLimitCache(int limit)
        {
            if (limit <= 0)
                throw new ArgumentOutOfRangeException();
            this.limit = limit;
        }
        
        protected abstract int GetItemSize(T item);
        
        public T Get(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException();
            lock (cache)
            {
                // A miss returns default(T) and leaves the use order unchanged.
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
            lock (cache)
            {
                // Replacing a key first subtracts the old item's size, so currSize stays the sum
                // of the stored items.
                if (cache.ContainsKey(id))
                    currSize -= GetItemSize(cache[id]);
                removeOrder.Remove(id);
                removeOrder.Add(id);
                cache[id] = item;
                currSize += GetItemSize(item);
                if (currSize < limit)
                    return;
                
                int index = 0;
                // Evicts from the oldest end, skipping the item just put, until the total fits or
                // only that item remains. An item larger than the limit is therefore kept alone.
                // With a limit of 100 holding A(60) and B(30), putting C(40) gives 130 and evicts
                // A, leaving 70.
                while (currSize > limit && removeOrder.Count > 1)
                {
                    var key = removeOrder[index];
                    if (key == id)
                    {
                        index++;
                        continue;
                    }
                    currSize -= GetItemSize(cache[key]);
                    cache.Remove(key);
                    removeOrder.RemoveAt(index);
                }
            }
        }
        
        public void Remove(string key)
        {
            lock (cache)
            {
                if (!cache.ContainsKey(key))
                    return;
                currSize -= GetItemSize(cache[key]);
                cache.Remove(key);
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
    }
}
