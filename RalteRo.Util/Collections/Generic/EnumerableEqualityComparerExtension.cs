/*
 * Wraps an element comparer so that whole sequences can be compared element by element, in order.
 */
using System.Collections.Generic;

namespace RalteRo.Util.Collections.Generic
{
    public static class EnumerableEqualityComparerExtension
    {
        public static EnumerableEqualityComparer<T> ForEnumerable<T>(this IEqualityComparer<T> comparer)
        {
            return new EnumerableEqualityComparer<T>(comparer);
        }
    }
}
