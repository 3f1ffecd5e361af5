/*
 * Read-only lookup over a string map that gives null for absent keys and can parse a value as a
 * long.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Core.Comm
{
    public class QueryWrapper
    {
        /// <summary>
        /// Holds the caller's dictionary itself, not a copy, so later changes to it show through.
        /// </summary>
        private readonly IDictionary<string, string> query;

        public QueryWrapper(IDictionary<string, string> map)
        {
            if (map == null) throw new ArgumentNullException("map");

            query = map;
        }

        public string GetValue(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            if (!query.ContainsKey(key)) return null;

            return query[key];
        }

        public long GetLong(string key)
        {
            // An absent key yields null, which long.Parse rejects with ArgumentNullException;
            // non-numeric text throws FormatException.
            return long.Parse(GetValue(key));
        }
    };
}
