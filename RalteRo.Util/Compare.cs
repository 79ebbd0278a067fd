/*
 * Builds IComparer instances from small pieces: a projection compared by another comparer, a fixed
 * preference order given as a list, and a tie-break chain. Compare<TElement>.By wraps a projection
 * in ProjectionComparison.ProjectionComparer, Prefer turns list positions into ranks, and ThenBy
 * stacks a further key behind an existing comparer, so calls chain as
 * Compare<T>.By(...).ThenBy(...).ThenBy(...).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util
{
    /// <summary>
    /// Utility/convenience shortcuts to create IComparer&lt;TElement&gt; instances
    /// (Mostly, thanks to type argument deduction on generic extension methods and other methods)
    /// </summary>
    public static class Compare<TElement>
    {
        /// <summary>
        /// A null projectionComparer falls back to Comparer&lt;TProject&gt;.Default; the projection
        /// runs once per argument on each Compare call.
        /// </summary>
        public static IComparer<TElement> By<TProject>(
            System.Func<TElement, TProject> projection,
            IComparer<TProject> projectionComparer = null)
        {
            projectionComparer = projectionComparer ?? Comparer<TProject>.Default;
            return new ProjectionComparison.ProjectionComparer<TElement, TProject>(projection, projectionComparer);
        }
    }

    public static class Compare
    {
        public static IComparer<T> Prefer<T>(IEqualityComparer<T> comparer, IEnumerable<T> firstToLast)
        {
            comparer = comparer ?? EqualityComparer<T>.Default;

            // Each item maps to its position, e.g. Prefer("b", "a") ranks b as 0 and a as 1, so b
            // sorts first. A duplicate item under the given equality comparer makes ToDictionary
            // throw ArgumentException.
            Dictionary<T, int> dict = firstToLast
                .Select((x, i) => new {x, i})
                .ToDictionary(x => x.x, x => x.i, comparer);

            // Every value compared later must appear in the list; an unlisted value makes the
            // dictionary lookup throw KeyNotFoundException.
            return new PreferenceComparer<T>(x => dict[x]);
        }

        public static IComparer<T> Prefer<T>(IEnumerable<T> firstToLast)
        {
            return Prefer<T>(null, firstToLast);
        }
        public static IComparer<T> Prefer<T>(params T[] firstToLast)
        {
            return Prefer(firstToLast.AsEnumerable());
        }

        internal class PreferenceComparer<T> : IComparer<T>
        {
            public readonly Func<T, int> Preference;

            public PreferenceComparer(Func<T, int> preference)
            {
                Preference = preference;
            }

            #region Implementation of IComparer<T>

            public int Compare(T x, T y)
            {
                // Compare index preferences only
                return Comparer<int>.Default.Compare(Preference(x), Preference(y));
            }

            #endregion
        }

        public static IComparer<TElement> ThenBy<TElement, TProject>(
            this IComparer<TElement> previousComparer,
            System.Func<TElement, TProject> projection,
            IComparer<TProject> projectionComparer = null)
        {
            return new ThenByComparer<TElement, TProject>(previousComparer, projection, projectionComparer);
        }

        internal class ThenByComparer<TElement, TProject> : IComparer<TElement>
        {
            public readonly IComparer<TElement> FirstCompareBy;

            public readonly Func<TElement, TProject> Projection;

            public readonly IComparer<TProject> ThenCompareBy;

            public ThenByComparer(
                IComparer<TElement> firstCompareBy,
                Func<TElement, TProject> projection,
                IComparer<TProject> thenCompareBy = null)
            {
                FirstCompareBy = firstCompareBy;
                Projection = projection;
                thenCompareBy = thenCompareBy ?? Comparer<TProject>.Default;
                ThenCompareBy = thenCompareBy;
            }

            #region Implementation of IComparer<TElement>

            /// <summary>
            /// The projected key is evaluated only when the earlier comparer reports a tie, so
            /// chained ThenBy calls act as successive tie-breakers; e.g. by length then by text,
            /// "ab" vs "ba" ties at 2 and is decided by the text comparison.
            /// </summary>
            public int Compare(TElement x, TElement y)
            {
                int c1 = FirstCompareBy.Compare(x, y);
                if (c1 != 0)
                    return c1;
                else
                {
                    return ThenCompareBy.Compare(
                        Projection(x),
                        Projection(y));
                }
            }
        }

        #endregion
    }
}
