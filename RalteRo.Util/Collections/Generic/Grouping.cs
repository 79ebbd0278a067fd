/*
 * Pairs a key with a sequence of values so the two can be handed out together as an IGrouping.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Collections.Generic
{
    public class Grouping<TKey, TValue> : IGrouping<TKey, TValue>
    {
        public readonly IEnumerable<TValue> Value;

        public Grouping(TKey key, IEnumerable<TValue> value)
        {
            Key = key;
            Value = value;
        }

        #region IGrouping<TKey,TValue> Membes

        public TKey Key { get; private set; }

        #endregion IGrouping<TKey,TValue> Membes

        #region IEnumerable<TValue> Membes

        /// <summary>
        /// Gets the enumerator for the Grouping.
        /// </summary>
        /// <returns>Gets the enumerator for the Grouping.</returns>
        public IEnumerator<TValue> GetEnumerator()
        {
            // Asks Value for a new enumerator on every call, so a deferred query behind it runs
            // again each time the grouping is enumerated.
            return Value.GetEnumerator();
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
