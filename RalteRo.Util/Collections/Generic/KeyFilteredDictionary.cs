/*
 * Shows the parent's entries limited to a key filter without copying them, so each call sees the
 * parent and the filter as they are at that moment. Keys is rebuilt on every access from the
 * filter's keys that the parent holds, and Count, Values, Clear and enumeration all run over that
 * list. Lookups and removals check the filter first, so a key outside it reads as absent. Add and
 * the indexer setter pass AssertInFilter before they reach the parent.
 */
namespace RalteRo.Util.Collections.Generic {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A view of the parent dictionary that holds only the entries whose keys are in the filter;
    /// writes go through to the parent, and a key outside the filter is refused.
    /// </summary>
    public class KeyFilteredDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
        private readonly IDictionary<TKey, TValue> _parent;
        private readonly ICollection<TKey> _keyFilter;

        public KeyFilteredDictionary(IDictionary<TKey, TValue> parent, ICollection<TKey> keyFilter) {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
            _keyFilter = keyFilter ?? throw new ArgumentNullException(nameof(keyFilter));
        }

        /// <summary>
        /// Keeps the filter's order, and Distinct drops keys the filter repeats: a filter [a, b, a,
        /// c] over a parent {a, b} gives [a, b] and Count 2.
        /// </summary>
        public ICollection<TKey> Keys => _keyFilter.Where(_parent.ContainsKey).Distinct().ToList();

        public ICollection<TValue> Values => Keys.Select(k => _parent[k]).ToList();

        public int Count => Keys.Count;

        public bool IsReadOnly => _parent.IsReadOnly;

        public TValue this[TKey key] {
            // A key that is in the filter but not in the parent falls through to the parent's own
            // indexer.
            get => _keyFilter.Contains(key) ? _parent[key] : throw new KeyNotFoundException();
            set => _parent[AssertInFilter(key)] = value;
        }

        public bool ContainsKey(TKey key) => _keyFilter.Contains(key) && _parent.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) {
            value = default;
            return _keyFilter.Contains(key) && _parent.TryGetValue(key, out value);
        }

        public void Add(TKey key, TValue value) => _parent.Add(AssertInFilter(key), value);

        public bool Remove(TKey key) => _keyFilter.Contains(key) && _parent.Remove(key);

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Contains(KeyValuePair<TKey, TValue> item) => _keyFilter.Contains(item.Key) && _parent.Contains(item);

        public bool Remove(KeyValuePair<TKey, TValue> item) => _keyFilter.Contains(item.Key) && _parent.Remove(item);

        public void Clear() {
            // Keys is a finished list, so removing entries from the parent inside the loop does
            // not disturb it; entries outside the filter stay in the parent.
            foreach (var key in Keys)
                _parent.Remove(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
            foreach (var item in this)
                array[arrayIndex++] = item;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() =>
            Keys.Select(k => new KeyValuePair<TKey, TValue>(k, _parent[k])).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private TKey AssertInFilter(TKey key) =>
            _keyFilter.Contains(key) ? key : throw new ArgumentException("Key is not in the filter", nameof(key));
    }
}
