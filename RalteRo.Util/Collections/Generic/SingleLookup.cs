/*
 * Presents one key and its values as an ILookup with a single group. Key matching goes through
 * Comparer, which is the default comparer for TKey unless one is given. The nested Grouping reads
 * Key and Values from its parent when asked instead of copying them.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Collections.Generic
{
    public class SingleLookup<TKey, TElement> : ILookup<TKey, TElement>
    {
        public readonly IEqualityComparer<TKey> Comparer;
        public readonly IEnumerable<TElement> Values;

        public SingleLookup(TKey key, IEnumerable<TElement> values, IEqualityComparer<TKey> comparer = null)
        {
            if (comparer == null)
                comparer = EqualityComparer<TKey>.Default;

            Key = key;
            Values = values;
            Comparer = comparer;
        }

        public TKey Key { get; private set; }

        #region IEnumerable<TKey> Members

        /// <summary>
        /// Yields exactly one grouping, which matches Count being fixed at 1 even when Values is
        /// empty.
        /// </summary>
        public IEnumerator<IGrouping<TKey, TElement>> GetEnumerator()
        {
            yield return new Grouping(this);
        }

        #endregion IEnumerable<TKey> Members

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members

        #region ILookup<TKey,TElement> Membes

        public bool Contains(TKey key)
        {
            // Only the stored key counts as contained; any key Comparer judges different gives
            // false.
            return Comparer.Equals(key, Key);
        }

        public int Count
        {
            get { return 1; }
        }

        public IEnumerable<TElement> this[TKey key]
        {
            // An unknown key gives an empty sequence instead of throwing.
            get { return !Comparer.Equals(key, Key) ? Enumerable.Empty<TElement>() : Values; }
        }

        #endregion ILookup<TKey,TElement> Membes

        class Grouping : IGrouping<TKey, TElement>
        {
            readonly SingleLookup<TKey, TElement> _parent;

            public Grouping(SingleLookup<TKey, TElement> parent)
            {
                _parent = parent;
            }

            #region IEnumerable<TElement> Members

            public IEnumerator<TElement> GetEnumerator()
            {
                // Enumerates the parent's Values anew on each call.
                return _parent.Values.GetEnumerator();
            }

            #endregion IEnumerable<TElement> Members

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion IEnumerable Members

            #region IGrouping<TKey,TElement> Membes

            public TKey Key
            {
                get { return _parent.Key; }
            }

            #endregion IGrouping<TKey,TElement> Membes
        }
    }
}
