using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Collections.Generic
{
    /// <summary>
    /// Implements IGrouping for Dictionary by providing influence to its backing store.
    /// </summary>
    /// <typeparam name="TKey">The dictionary's Key type.</typeparam>
    /// <typeparam name="TValue">The dictionary's Value type.</typeparam>
    public class DictionaryGrouping<TKey, TValue> : IGrouping<TKey, TValue>
    {
        readonly IDictionary<TKey, IEnumerable<TValue>> _dictionary;

        public TKey Key { get; private set; }

        /// <summary>
        /// The dictionary is held by reference, so later changes to it show up when the grouping is
        /// enumerated.
        /// </summary>
        public DictionaryGrouping(IDictionary<TKey, IEnumerable<TValue>> dictionary, TKey key)
        {
            _dictionary = dictionary;
            Key = key;
        }

        #region IEnumerable<TKey> Members

        /// <summary>
        /// Gets the enumerator for the Grouping.
        /// </summary>
        /// <returns>Gets the enumerator for the Grouping.</returns>
        public IEnumerator<TValue> GetEnumerator()
        {
            // Looks the key up on every enumeration; if the key has since been removed, the
            // dictionary indexer throws KeyNotFoundException.
            return _dictionary[Key].GetEnumerator();
        }

        #endregion IEnumerable<TKey> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members
    }
}

namespace RalteRo.Util.Collections.Generic
{
    /// <summary>
    /// Implements an ILookup for a Dictionary.
    /// </summary>
    /// <typeparam name="TKey">The dictionary's key type.</typeparam>
    /// <typeparam name="TValue">The dictionary's value type.</typeparam>
    public class DictionaryLookup<TKey, TValue> : ILookup<TKey, TValue>
    {
        /// <summary>
        /// Holds the dictionary by reference, so Count, Contains and the groupings follow later
        /// changes to it.
        /// </summary>
        readonly IDictionary<TKey, IEnumerable<TValue>> _dictionary;

        public DictionaryLookup(IDictionary<TKey, IEnumerable<TValue>> dictionary)
        {
            _dictionary = dictionary;
        }

        #region ILookup<TKey,TValue> Membes

        /// <summary>
        /// Determines whether the dictionary contains the specified key.
        /// </summary>
        /// <param name="key">The key to find in the dictionary.</param>
        public bool Contains(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returns the count of the dictionary's contents.
        /// </summary>
        public int Count
        {
            get { return _dictionary.Count; }
        }

        /// <summary>
        /// Gets the group associated with the specified key.
        /// </summary>
        /// <param name="key">The key to find in the dictionary.</param>
        public IEnumerable<TValue> this[TKey key]
        {
            // Unlike the ILookup built by LINQ, a missing key throws from the dictionary indexer
            // instead of yielding an empty sequence.
            get { return _dictionary[key]; }
        }

        #endregion ILookup<TKey,TValue> Membes

        #region IEnumerable<IGrouping> Membes

        /// <summary>
        /// Gets the enumerator for the dictionary lookup.
        /// </summary>
        public IEnumerator<IGrouping<TKey, TValue>> GetEnumerator()
        {
            // Creates a fresh grouping per key on each enumeration; each one reads its values
            // through the dictionary when enumerated.
            return _dictionary.Keys.Select(key => new DictionaryGrouping<TKey, TValue>(_dictionary, key)).GetEnumerator();
        }

        #endregion IEnumerable<IGrouping> Membes

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members
    }
}
