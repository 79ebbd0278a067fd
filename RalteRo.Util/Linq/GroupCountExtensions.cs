/*
 * Lazily yields each source item unchanged while counting items per key in the caller's
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace RalteRo.Util.Linq
{
    public static class GroupCountExtensions
    {
        public static IEnumerable<TSource> CountGroup<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IDictionary<TKey, long> counter)
        {
            foreach (var item in source)
            {
                var key = keySelector(item);

                lock (counter)
                {
                    // A missing key leaves val at zero, so that key's first count is 1.
                    counter.TryGetValue(key, out var val);
                    counter[key] = val + 1;
                }

                yield return item;
            }
        }
    }
}
