// Stand-in for the C5 generic collections library (not served by any registry here): only the
// members RalteRo.Util calls, an interval heap and a sorted tree dictionary, written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace C5
{
    /// <summary>
    /// Imitates C5's interval heap and sorted tree dictionary. The heap keeps its interval pairs in
    /// one list, and the dictionary wraps SortedDictionary.
    /// </summary>
    public enum MemoryType { Normal, Safe, Strict }

    public struct KeyValuePair<K, V>
    {
        public K Key;
        public V Value;

        public KeyValuePair(K key, V value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// A double-ended priority queue: node k holds the interval [items[2k], items[2k+1]], the left
    /// ends forming a min-heap and the right ends a max-heap.
    /// </summary>
    public class IntervalHeap<T> : IEnumerable<T>
    {
        private readonly List<T> items;
        private readonly IComparer<T> comparer;

        public IntervalHeap(IComparer<T> comparer) : this(16, comparer) { }

        /// <summary>
        /// The memory type is ignored here, whereas C5 uses it to govern how enumerators are
        /// created.
        /// </summary>
        public IntervalHeap(IComparer<T> comparer, MemoryType memoryType) : this(16, comparer) { }

        public IntervalHeap(int capacity, IComparer<T> comparer)
        {
            items = new List<T>(Math.Max(capacity, 1));
            this.comparer = comparer ?? Comparer<T>.Default;
        }

        public int Count => items.Count;

        public bool IsEmpty => items.Count == 0;

        public T FindMin()
        {
            AssertNotEmpty();
            return items[0];
        }

        public T FindMax()
        {
            AssertNotEmpty();
            return items.Count == 1 ? items[0] : items[1];
        }

        public void AddAll(IEnumerable<T> values)
        {
            foreach (var value in values)
                Add(value);
        }

        public bool Add(T value)
        {
            items.Add(value);
            int last = items.Count - 1, node = last / 2;
            if (last % 2 == 1)
            {
                // Second item of its node: order the pair, then lift the end that moved.
                if (Less(last, last - 1))
                {
                    Swap(last, last - 1);
                    SiftUpMin(node);
                }
                else SiftUpMax(node);
            }
            else if (node > 0)
            {
                int parent = (node - 1) / 2;
                if (Less(last, 2 * parent)) SiftUpMin(node);
                else if (Less(2 * parent + 1, last)) SiftUpMax(node);
            }
            return true;
        }

        public T DeleteMin()
        {
            AssertNotEmpty();
            var result = items[0];
            MoveLastTo(0);
            if (items.Count > 0) SiftDown(0, true);
            return result;
        }

        public T DeleteMax()
        {
            AssertNotEmpty();
            if (items.Count == 1)
                return DeleteMin();
            var result = items[1];
            MoveLastTo(1);
            if (items.Count > 1) SiftDown(0, false);
            return result;
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void AssertNotEmpty()
        {
            // An empty heap throws InvalidOperationException here, whereas C5 throws
            // NoSuchItemException.
            if (items.Count == 0)
                throw new InvalidOperationException("Heap is empty");
        }

        private void MoveLastTo(int index)
        {
            int last = items.Count - 1;
            items[index] = items[last];
            items.RemoveAt(last);
        }

        private int MaxIndex(int node) => 2 * node + 1 < items.Count ? 2 * node + 1 : 2 * node;

        private bool Less(int a, int b) => comparer.Compare(items[a], items[b]) < 0;

        private void Swap(int a, int b)
        {
            var t = items[a];
            items[a] = items[b];
            items[b] = t;
        }

        private void SiftUpMin(int node)
        {
            while (node > 0)
            {
                int parent = (node - 1) / 2;
                if (!Less(2 * node, 2 * parent)) break;
                Swap(2 * node, 2 * parent);
                node = parent;
            }
        }

        private void SiftUpMax(int node)
        {
            while (node > 0)
            {
                int parent = (node - 1) / 2;
                if (!Less(2 * parent + 1, MaxIndex(node))) break;
                Swap(MaxIndex(node), 2 * parent + 1);
                node = parent;
            }
        }

        private void SiftDown(int node, bool min)
        {
            while (true)
            {
                if (2 * node + 1 < items.Count && Less(2 * node + 1, 2 * node))
                    Swap(2 * node, 2 * node + 1);
                int best = -1;
                for (int child = 2 * node + 1; child <= 2 * node + 2 && 2 * child < items.Count; child++)
                {
                    if (best < 0 || (min ? Less(2 * child, 2 * best) : Less(MaxIndex(best), MaxIndex(child))))
                        best = child;
                }
                if (best < 0) return;
                int from = min ? 2 * node : 2 * node + 1, to = min ? 2 * best : MaxIndex(best);
                if (min ? !Less(to, from) : !Less(from, to)) return;
                Swap(from, to);
                node = best;
            }
        }
    }

    /// <summary>A dictionary kept sorted by its keys' comparer.</summary>
    public class TreeDictionary<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        private readonly SortedDictionary<K, V> dictionary;
        private readonly IComparer<K> comparer;

        public TreeDictionary(IComparer<K> comparer)
        {
            this.comparer = comparer ?? Comparer<K>.Default;
            dictionary = new SortedDictionary<K, V>(this.comparer);
        }

        public int Count => dictionary.Count;

        /// <summary>
        /// A missing key throws SortedDictionary's KeyNotFoundException here, whereas C5 throws
        /// NoSuchItemException.
        /// </summary>
        public V this[K key] => dictionary[key];

        public bool Contains(K key) => dictionary.ContainsKey(key);

        /// <summary>
        /// A duplicate key throws SortedDictionary's ArgumentException here, whereas C5 throws
        /// DuplicateNotAllowedException.
        /// </summary>
        public void AddAll(IEnumerable<KeyValuePair<K, V>> pairs)
        {
            foreach (var pair in pairs)
                dictionary.Add(pair.Key, pair.Value);
        }

        /// <summary>Adds pairs that come in strictly ascending key order; refuses any other order.</summary>
        public void AddSorted(IEnumerable<KeyValuePair<K, V>> pairs)
        {
            var first = true;
            var previous = default(K);
            foreach (var pair in pairs)
            {
                if (!first && comparer.Compare(previous, pair.Key) >= 0)
                    throw new ArgumentException("Argument not sorted");
                dictionary.Add(pair.Key, pair.Value);
                previous = pair.Key;
                first = false;
            }
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            foreach (var pair in dictionary)
                yield return new KeyValuePair<K, V>(pair.Key, pair.Value);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
