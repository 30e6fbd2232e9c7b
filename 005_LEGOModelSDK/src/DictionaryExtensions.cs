/*
 * Merges two dictionaries into a new one and leaves both inputs unchanged. Entries from second are
 * written last, so they win on shared keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LEGO.ModelSDK
{
    public static class DictionaryExtensions
    {
        public static Dictionary<T1, T2> Merge<T1, T2>(this Dictionary<T1, T2> first, Dictionary<T1, T2> second)
        {
            if(first == null)
                throw new ArgumentNullException("first");
            if(second == null)
                throw new ArgumentNullException("second");

            var merged = new Dictionary<T1, T2>();

            first.ToList().ForEach(kv => merged[kv.Key] = kv.Value);
            // For example, {a:1, b:2} merged with {b:3} gives {a:1, b:3}.
            second.ToList().ForEach(kv => merged[kv.Key] = kv.Value);

            return merged;
        }

    }
}
