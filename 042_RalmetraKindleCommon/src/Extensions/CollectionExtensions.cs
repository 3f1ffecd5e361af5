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
    }
}
