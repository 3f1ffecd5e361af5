/*
 * Dictionary helpers. One reads a key as an Optional value instead of throwing when the key is
 * missing. The other inserts a value, or merges it into the stored one through a caller-supplied
 * function.
 */
using System;
using System.Collections.Generic;
using Optional;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class DictionaryExtensions
    {
        public static Option<TValue> Contains<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
        {
            if (dict == null)
            {
                throw new ArgumentNullException(nameof(dict));
            }
            
            return dict.ContainsKey(key) 
                ? dict[key].Some() 
                : Option.None<TValue>();
        }

        public static void InsertOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue val, Func<TValue, TValue, TValue> update)
        {
            if (dict == null)
            {
                throw new ArgumentNullException(nameof(dict));
            }

            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }
            
            // For an existing key the stored value becomes update(old, val); with addition, a
            // stored 3 and a val of 4 give 7. A new key stores val as given, and update is not
            // called.
            if (dict.ContainsKey(key))
            {
                dict[key] = update(dict[key], val);
            }
            else
            {
                dict[key] = val;
            }
        }
    }
}
