using System;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util
{
    /// <summary>
    ///     Compare 2 list (in <see cref="IList{T}" /> type) by content, not reference.
    ///     If content-wise these 2 lists are equal, they will be treated as equal.
    /// </summary>
    public class ListEqualityComparer<T> : IEqualityComparer<IList<T>>
    {
        /// <summary>
        ///     How to compare item between 2 instances of list.
        /// </summary>
        public readonly IEqualityComparer<T> ItemComparer;

        public ListEqualityComparer(IEqualityComparer<T> itemComparer = null)
        {
            if (itemComparer == null) itemComparer = EqualityComparer<T>.Default;
            ItemComparer = itemComparer;
        }

        /// <summary>
        /// Two null lists are equal; a null list and a non-null one are not.
        /// </summary>
        public bool Equals(IList<T> x, IList<T> y)
        {
            if (x == null) return y == null;
            if (y == null) return false;
            // The count check has to come first, because Zip stops at the shorter list.
            if (x.Count != y.Count) return false;
            return x
                .Zip(y, (a, b) => ItemComparer.Equals(a, b))
                .All(eq => eq);
        }

        public int GetHashCode(IList<T> obj)
        {
            // Uses the count only, so lists of equal length share a hash; this agrees with Equals
            // whatever comparer is used for the items.
            return obj?.Count ?? 0;
        }
    }

    public static class ListEqualityComparerExtensions
    {
        /// <summary>
        ///     <see cref="ListEqualityComparer{T}" />
        /// </summary>
        public static bool EqualsContent<T>(this IList<T> left, IList<T> right,
            IEqualityComparer<T> itemComparer = null)
        {
            var comparer = new ListEqualityComparer<T>(itemComparer);
            return comparer.Equals(left, right);
        }
    }
}
