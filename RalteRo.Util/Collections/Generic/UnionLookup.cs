using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Collections.Generic
{
    /// <summary>
    /// The union of several lookups, evaluated lazily on each access: a key holds the elements that
    /// every lookup holds under it, in the lookups' order.
    /// </summary>
    public class UnionLookup<TKey, TElement> : ILookup<TKey, TElement>
    {
        private readonly IEnumerable<ILookup<TKey, TElement>> _lookups;
        private readonly IEqualityComparer<TKey> _keyComparer;

        public UnionLookup(IEnumerable<ILookup<TKey, TElement>> lookups, IEqualityComparer<TKey> keyComparer)
        {
            _lookups = lookups;
            _keyComparer = keyComparer ?? EqualityComparer<TKey>.Default;
        }

        private IEnumerable<TKey> Keys => _lookups.SelectMany(l => l.Select(g => g.Key)).Distinct(_keyComparer);

        public IEnumerable<TElement> this[TKey key] =>
            new UnionGrouping<TKey, TElement>(key, _lookups.Select(l => l.Where(g => _keyComparer.Equals(g.Key, key)).SelectMany(g => g)));

        public int Count => Keys.Count();

        public bool Contains(TKey key) => Keys.Contains(key, _keyComparer);

        public IEnumerator<IGrouping<TKey, TElement>> GetEnumerator() =>
            Keys.Select(k => (IGrouping<TKey, TElement>)this[k]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
