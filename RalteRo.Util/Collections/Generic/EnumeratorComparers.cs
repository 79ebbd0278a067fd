/*
 * Compares sequences through their enumerators: ordering looks only at the current elements, while
 * equality walks both sequences to the end.
 */
using System.Collections.Generic;

namespace RalteRo.Util.Collections.Generic
{
    public class EnumeratorComparer<T> : IComparer<IEnumerator<T>>
    {
        public IComparer<T> Comparer { get; private set; }

        public EnumeratorComparer(IComparer<T> comparer)
        {
            Comparer = comparer;
        }

        /// <summary>
        /// Reads only Current, so both enumerators must already be positioned; a null enumerator
        /// sorts before any non-null one.
        /// </summary>
        public int Compare(IEnumerator<T> x, IEnumerator<T> y)
        {
            if (x == null)
                return y == null ? 0 : int.MinValue;

            if (y == null)
                return int.MaxValue;

            return Comparer.Compare(x.Current, y.Current);
        }
    }

    public class EnumeratorEqualityComparer<T> : IEqualityComparer<IEnumerator<T>>
    {
        public IEqualityComparer<T> Comparer;

        public EnumeratorEqualityComparer(IEqualityComparer<T> comparer)
        {
            Comparer = comparer;
        }

        /// <summary>
        /// Consumes both enumerators in lockstep and returns true only when every pair matches and
        /// both end together: [1,2] against [1,2,3] ends with xmn false and ymn true, so false.
        /// </summary>
        public bool Equals(IEnumerator<T> x, IEnumerator<T> y)
        {
            var xmn = x.MoveNext();
            var ymn = y.MoveNext();

            while (xmn == ymn & xmn)
            {
                if (!Comparer.Equals(x.Current, y.Current))
                    return false;

                xmn = x.MoveNext();
                ymn = y.MoveNext();
            }

            return xmn == ymn;
        }

        /// <summary>
        /// Every enumerator hashes to 0, so hash-based collections rely entirely on Equals.
        /// </summary>
        public int GetHashCode(IEnumerator<T> obj)
        {
            return 0;
        }
    }

    public class EnumerableEqualityComparer<T> : IEqualityComparer<IEnumerable<T>>
    {
        public readonly IEqualityComparer<IEnumerator<T>> ItComparer;
        public readonly IEqualityComparer<T> Comparer;

        public EnumerableEqualityComparer(IEqualityComparer<T> comparer)
        {
            Comparer = comparer;
            ItComparer = new EnumeratorEqualityComparer<T>(comparer);
        }

        public bool Equals(IEnumerable<T> x, IEnumerable<T> y)
        {
            // The using blocks dispose both enumerators even when the comparison returns early.
            using (var xit = x.GetEnumerator())
            using (var yit = y.GetEnumerator())
                return ItComparer.Equals(xit, yit);
        }

        public int GetHashCode(IEnumerable<T> obj)
        {
            return 0;
        }
    }
}
