using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Collections.Generic
{
    /// <summary>
    /// Groups element union results by key.
    /// </summary>
    /// <typeparam name="TKey">The type of Key.</typeparam>
    /// <typeparam name="TElement">The type of Value.</typeparam>
    public class UnionGrouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        readonly TKey _key;
        public IEnumerable<IEnumerable<TElement>> Elements;

        public UnionGrouping(TKey key, IEnumerable<IEnumerable<TElement>> elements)
        {
            _key = key;
            Elements = elements;
        }

        #region IGrouping<TKey,TValue> Membes

        /// <summary>
        /// Gets the key for the values.
        /// </summary>
        public TKey Key
        {
            get { return _key; }
        }

        #endregion IGrouping<TKey,TValue> Membes

        #region IEnumerable<TValue> Membes

        /// <summary>
        /// Gets the enumerator for the Grouping.
        /// </summary>
        /// <returns>Gets the enumerator for the Grouping.</returns>
        public IEnumerator<TElement> GetEnumerator()
        {
            // Flattens the inner sequences in order each time it is enumerated; duplicates are
            // kept rather than removed, despite the union in the name.
            return Elements.SelectMany(x => x.AsEnumerable()).GetEnumerator();
        }

        #endregion IEnumerable<TValue> Membes

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members
    }
}
