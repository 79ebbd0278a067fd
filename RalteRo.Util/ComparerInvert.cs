/*
 * Reverses the ordering of a comparer by wrapping it in an inner class that swaps the two
 * arguments. Inverting an already inverted comparer unwraps it instead of nesting another layer.
 */
using System.Collections.Generic;

namespace RalteRo.Util
{
    public static class ComparerInvert
    {
        /// <summary>
        ///     Invert a comparer.
        /// </summary>
        public static IComparer<T> Invert<T>(this IComparer<T> parent)
        {
            if (parent == null)
                return null;
            // Unwrapping means Invert(Invert(c)) returns c itself, not a double wrapper.
            if (parent is ComparerInverter<T> comparerInverter)
                return comparerInverter.Parent;
            return new ComparerInverter<T>(parent);
        }

        /// <summary>
        ///     Inverted result of a comparer instance.
        /// </summary>
        internal class ComparerInverter<T> : IComparer<T>
        {
            //  readonly
            public readonly IComparer<T> Parent;

            public ComparerInverter(IComparer<T> parent)
            {
                Parent = parent;
            }

            public int Compare(T x, T y)
            {
                return Parent.Compare(y, x);
            }
        }
    }
}
