/*
 * Keeps a many-to-many relation between T1 and T2 values as two mirrored dictionaries of sets, one
 * keyed by each side, so associations can be looked up from either end directly. Each add and
 * remove updates both dictionaries inside lock(this), and the removal paths drop a key as soon as
 * its set becomes empty. Enumeration, ContainsTuple and the ILookup views read the same
 * dictionaries under that lock and hand out list copies rather than the live sets. The factory
 * delegates decide which ISet type backs each newly created key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Collections
{
    /// <summary>
    /// Collection of Tuple objects,
    /// supplying ILookup views for T1=>T2 and T2=>T1
    /// </summary>
    public class ManyToMany<T1, T2> : IEnumerable<Tuple<T1, T2>>
    {
        /// <summary>
        /// Builds the ISet&lt;T2&gt; stored in _t12 for a new T1 key; it receives this instance and
        /// that key. _makeT1 does the same for _t21.
        /// </summary>
        Func<ManyToMany<T1, T2>, T1, ISet<T2>> _makeT2;
        Func<ManyToMany<T1, T2>, T2, ISet<T1>> _makeT1;
        /// <summary>
        /// _t12 maps each T1 to its associated T2 values and _t21 holds the same pairs reversed;
        /// every mutating method keeps the two in step. The constructor replaces both initial
        /// dictionaries.
        /// </summary>
        IDictionary<T1, ISet<T2>> _t12 = new Dictionary<T1, ISet<T2>>();
        IDictionary<T2, ISet<T1>> _t21 = new Dictionary<T2, ISet<T1>>();

        /// <summary>
        /// Create a new ManyToMany instance. If dictionaries not passed, builds new ones.
        /// </summary>
        public ManyToMany(
            IDictionary<T1, ISet<T2>> t12 = null,
            IDictionary<T2, ISet<T1>> t21 = null,
            Func<ManyToMany<T1, T2>, T2, ISet<T1>> makeT1 = null,
            Func<ManyToMany<T1, T2>, T1, ISet<T2>> makeT2 = null)
        {
            // Supplied dictionaries are stored by reference, so changes made to them from outside
            // skip both the lock and the mirroring between the two sides.
            if (t12 == null) t12 = new Dictionary<T1, ISet<T2>>();
            if (t21 == null) t21 = new Dictionary<T2, ISet<T1>>();
            // The default factories create HashSets with the default equality comparer for each
            // element type.
            if (makeT1 == null) makeT1 = (p1, p2) => new HashSet<T1>();
            if (makeT2 == null) makeT2 = (p1, p2) => new HashSet<T2>();
            _t12 = t12;
            _t21 = t21;
            _makeT1 = makeT1;
            _makeT2 = makeT2;
        }

        /// <summary>
        /// Adds/updates the association t1--t2. Returns true if association added, false if already there.
        /// </summary>
        public bool AddTuple(T1 t1, T2 t2)
        {
            // lock(this) is shared with outside code that locks the same instance; reads such as
            // ContainsTuple and the lookups take it too, and enumerate a copy taken under it.
            lock (this)
            {
                // Checking only the T1 side is enough because the two sides mirror each other: if
                // t2 is in s1, then t1 is already in _t21[t2].
                var s1 = GetOrCreateT1(t1);
                if (s1.Contains(t2)) return false;
                s1.Add(t2);
                GetOrCreateT2(t2).Add(t1);
                return true;
            }
        }
        /// <summary>
        /// Removes the given association t1--t2. Returns true if association removed, false if it weren't there.
        /// </summary>
        public bool RemoveTuple(T1 t1, T2 t2)
        {
            lock (this)
            {
                // to value is in present, remove it, if remove isn't successful, no values removed.
                if (!_t12.TryGetValue(t1, out var s) || !s.Remove(t2)) return false;
                // Empty sets are removed so that Contains and Count on the lookups only ever see
                // keys that still have associations.
                if (!s.Any()) _t12.Remove(t1);
                // The indexer relies on the mirror entry existing, which AddTuple guarantees by
                // adding to both sides together.
                var s2 = _t21[t2];
                s2.Remove(t1);
                if (!s2.Any()) _t21.Remove(t2);
                return true;

            }
        }

        public bool ContainsTuple(T1 t1, T2 t2)
        {
            lock (this)
            {
                // A missing t1 gives false without creating an entry, unlike AddTuple.
                return _t12.TryGetValue(t1, out var x) ? x.Contains(t2) : false;
            }
        }

        /// <summary>
        /// Add all tuples for T1=>T2
        /// </summary>
        public int Add1(T1 t1, IEnumerable<T2> t2S)
        {
            lock (this)
            {
                // Monitor locks are reentrant, so the AddTuple calls made while this lock is held
                // run on the same thread without blocking, and the whole batch is atomic for other
                // lockers. The sum counts only new pairs. For example, with t2S = {a, b, a} and a
                // already present, the result is 1.
                return t2S.Select((T2 t2) => AddTuple(t1, t2)).Sum(x => x ? 1 : 0);
            }
        }
        /// <summary>
        /// Add all tuples for T2=>T1
        /// </summary>
        public int Add2(T2 t2, IEnumerable<T1> t1S)
        {
            lock (this)
            {
                // Mirror of Add1 with the roles swapped; every pair has t2 as its second item.
                return t1S.Select((T1 t1) => AddTuple(t1, t2)).Sum(x => x ? 1 : 0);
            }
        }

        /// <summary>
        /// Remove all tuples with first item the given value
        /// </summary>
        /// <returns>count removed</returns>
        public int Remove1(T1 t1)
        {
            int n = 0;
            lock (this)
            {
                // The key is removed first, then its detached set is walked to undo each mirror
                // entry. n counts every T2 in that set.
                if (!_t12.TryGetValue(t1, out var s))
                    return 0;
                else
                {
                    _t12.Remove(t1);
                    foreach (var t2 in s)
                    {
                        var s2 = _t21[t2];
                        // A mirror set left empty is dropped along with its key.
                        if (s2.Remove(t1)) if (!s2.Any()) _t21.Remove(t2);
                        ++n;
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// Remove all tuples with second item the given value
        /// </summary>
        /// <returns>count removed</returns>
        public int Remove2(T2 t2)
        {
            int n = 0;
            lock (this)
            {
                // Same as Remove1, but starting from the T2 side.
                if (!_t21.TryGetValue(t2, out var s))
                    return 0;
                else
                {
                    _t21.Remove(t2);
                    foreach (var t1 in s)
                    {
                        var s2 = _t12[t1];
                        if (s2.Remove(t2)) if (!s2.Any()) _t12.Remove(t1);
                        ++n;
                    }
                }
            }
            return n;
        }


        /// <summary>
        /// Returns the T2 set for key t1, creating and storing it through the factory when absent.
        /// It takes no lock of its own, and AddTuple calls it while holding the lock.
        /// </summary>
        protected ISet<T2> GetOrCreateT1(T1 t1)
        {
            if (!_t12.TryGetValue(t1, out var s))
            {
                s = _makeT2(this, t1);
                _t12[t1] = s;
            }
            return s;
        }
        /// <summary>
        /// Returns the T1 set for key t2, creating it through _makeT1 when absent.
        /// </summary>
        protected ISet<T1> GetOrCreateT2(T2 t2)
        {
            if (!_t21.TryGetValue(t2, out var s))
            {
                s = _makeT1(this, t2);
                _t21[t2] = s;
            }
            return s;
        }

        /// <summary>
        /// Return an ILookup (T1=>T2)
        /// </summary>
        public ILookup<T1, T2> T12 => new T12Lookup(this);

        /// <summary>
        /// Return an ILookup (T2=>T1)
        /// </summary>
        public ILookup<T2, T1> T21 => new T21Lookup(this);

        public IEnumerator<Tuple<T1, T2>> GetEnumerator()
        {
            // Enumerates a copy taken under the lock, so changes made meanwhile are not seen.
            lock (this)
            {
                // ToList builds the tuples while the lock is held, and the returned enumerator
                // walks that list in dictionary order.
                return this._t12.SelectMany(x => x.Value.Select(y => Tuple.Create(x.Key, y))).ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Stores only the key and reads the parent's set again on each enumeration. If the key has
        /// been removed since, _t12[Key] throws KeyNotFoundException.
        /// </summary>
        class T12Grouping : IGrouping<T1, T2>
        {
            public readonly ManyToMany<T1, T2> Parent;

            public IEnumerator<T2> GetEnumerator()
            {
                lock (Parent)
                {
                    return Parent._t12[
                        Key
                        ].ToList().GetEnumerator();
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public T1 Key { get; set; }

            public T12Grouping(ManyToMany<T1, T2> parent, T1 key)
            {
                this.Parent = parent;
                this.Key = key;
            }
        }

        /// <summary>
        /// A live view: it holds only the parent reference and reads its dictionaries on each call.
        /// </summary>
        class T12Lookup : ILookup<T1, T2>
        {
            public readonly ManyToMany<T1, T2> Parent;

            public T12Lookup(ManyToMany<T1, T2> parent)
            {
                this.Parent = parent;
            }

            public bool Contains(T1 key)
            {
                lock (Parent)
                {
                    return this.Parent._t12.ContainsKey(key);
                }
            }

            /// <summary>
            /// Reads without the lock and gives the number of distinct T1 keys, not the number of
            /// associations.
            /// </summary>
            public int Count => Parent._t12.Count;

            public IEnumerable<T2> this[T1 key]
            {
                // An absent key throws KeyNotFoundException from the dictionary indexer. A present
                // key returns a copy of its set.
                get { lock (Parent) return Parent._t12[key].ToList(); }
            }

            public IEnumerator<IGrouping<T1, T2>> GetEnumerator()
            {
                List<T1> keys;
                // The keys are copied under the lock, then groupings are yielded lazily with the
                // lock released. Each grouping reads its set only when it is enumerated.
                lock (Parent) keys = Parent._t12.Keys.ToList();
                foreach (var t1 in keys)
                {
                    yield return new T12Grouping(this.Parent, t1);
                }
                yield break;
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Mirror of T12Grouping, reading _t21 for a T2 key.
        /// </summary>
        class T21Grouping : IGrouping<T2, T1>
        {
            public readonly ManyToMany<T1, T2> Parent;

            public IEnumerator<T1> GetEnumerator()
            {
                lock (Parent)
                {
                    return Parent._t21[
                        Key
                        ].ToList().GetEnumerator();
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public T2 Key { get; set; }

            public T21Grouping(ManyToMany<T1, T2> parent, T2 key)
            {
                this.Parent = parent;
                this.Key = key;
            }
        }

        /// <summary>
        /// Mirror of T12Lookup over _t21.
        /// </summary>
        class T21Lookup : ILookup<T2, T1>
        {
            public readonly ManyToMany<T1, T2> Parent;

            public T21Lookup(ManyToMany<T1, T2> parent)
            {
                this.Parent = parent;
            }

            public bool Contains(T2 key)
            {
                lock (Parent)
                {
                    return this.Parent._t21.ContainsKey(key);
                }
            }

            /// <summary>
            /// Number of distinct T2 keys, read without the lock.
            /// </summary>
            public int Count => Parent._t21.Count;

            public IEnumerable<T1> this[T2 key]
            {
                // Throws KeyNotFoundException for an absent key.
                get { lock (Parent) return Parent._t21[key].ToList(); }
            }

            public IEnumerator<IGrouping<T2, T1>> GetEnumerator()
            {
                List<T2> keys;
                // Copies the T2 keys under the lock and yields each grouping after the lock is
                // released.
                lock (Parent) keys = Parent._t21.Keys.ToList();
                foreach (var t2 in keys)
                {
                    yield return new T21Grouping(this.Parent, t2);
                }
                yield break;
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
