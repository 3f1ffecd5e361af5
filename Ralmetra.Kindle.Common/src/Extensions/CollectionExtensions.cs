using System;
using System.Collections.Generic;

namespace Ralmetra.Kindle.Common.Extensions
{
    public static class CollectionExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue();
        }

        /// <summary>Each item with its position, counted from 0.</summary>
        public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> source)
        {
            var index = 0;
            foreach (var item in source)
            {
                yield return (item, index++);
            }
        }
    }
}
