/*
 * Unpacks the first two or three items of a sequence into out variables, reading one enumerator a
 * single time. Too few items throws IndexOutOfRangeException, and extra items throw
 * ArgumentException unless ignoreRest is set. The TSource : TItem constraint lets items be
 * assigned to a base type without casting.
 */
using System;
using System.Collections.Generic;

namespace RalteRo.Util.Linq {
    public static class UnpackExtensions {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void UnList<TSource, TItem>(this IEnumerable<TSource> source, out TItem item1, out TItem item2, bool ignoreRest = false)
            where TSource : TItem {
            // The using declaration disposes the enumerator on every exit, including the throws
            // below.
            using var iterator = source.GetEnumerator();
            if (!iterator.MoveNext())
                throw new IndexOutOfRangeException();
            item1 = iterator.Current;
            if (!iterator.MoveNext())
                throw new IndexOutOfRangeException();
            item2 = iterator.Current;
            // Returning here reads no item past the second, so an endless sequence can still be
            // unpacked.
            if (ignoreRest)
                return;
            // For [1, 2, 3] this MoveNext succeeds and throws, while for [1, 2] it returns false
            // and the method completes.
            if (iterator.MoveNext())
                throw new ArgumentException($"Expected 2 items, got more", nameof(source));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void UnList<TSource, TItem>(this IEnumerable<TSource> source, out TItem item1, out TItem item2, out TItem item3, bool ignoreRest = false)
            where TSource : TItem {
            using var iterator = source.GetEnumerator();
            if (!iterator.MoveNext())
                throw new IndexOutOfRangeException();
            item1 = iterator.Current;
            if (!iterator.MoveNext())
                throw new IndexOutOfRangeException();
            item2 = iterator.Current;
            if (!iterator.MoveNext())
                throw new IndexOutOfRangeException();
            item3 = iterator.Current;
            // As in the two-item overload, no fourth item is read when ignoreRest is set.
            if (ignoreRest)
                return;
            if (iterator.MoveNext())
                throw new ArgumentException($"Expected 3 items, got more", nameof(source));
        }
    }
}
