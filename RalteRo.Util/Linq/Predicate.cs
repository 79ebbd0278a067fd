using System;
using System.Collections.Generic;

namespace RalteRo.Util.Linq
{
    public static class Predicate
    {
        /// <summary>
        /// Returns true iff contains exactly one
        /// </summary>
        public static bool IsSingle<TSource>(this IEnumerable<TSource> items, TSource matching)
        {
            // A null comparer falls back to the default equality comparer.
            return items.IsSingle(matching, null);
        }

        /// <summary>
        /// Returns true iff contains exactly one
        /// </summary>
        public static bool IsSingle<TSource>(this IEnumerable<TSource> items, TSource matching, IEqualityComparer<TSource> comparer)
        {
            if (comparer == null) comparer = EqualityComparer<TSource>.Default;
            return items.IsSingle(x => comparer.Equals(x, matching));
        }

        /// <summary>
        /// Returns true iff contains exactly one matching
        /// </summary>
        public static bool IsSingle<TSource>(this IEnumerable<TSource> items, Func<TSource, bool> predicate)
        {
            // A null sequence counts as not single instead of throwing.
            if (items == null) return false;
            using (var enumerator = items.GetEnumerator())
            {
                bool ok = enumerator.MoveNext();
                // An empty sequence is false.
                if(!ok) return false;

                var result = predicate(enumerator.Current);
                // Non-matching elements before the first match are skipped.
                while (!result && enumerator.MoveNext()) result = predicate(enumerator.Current);
                if (!result) return false;

                var hasSecond = false;
                // A second matching element gives false, so reading stops there; non-matching
                // ones are skipped.
                while (!hasSecond && enumerator.MoveNext()) hasSecond = predicate(enumerator.Current);
                if (hasSecond) return false;
            }

            return true;
        }
    }
}
