/*
 * Merges sequences that are already sorted by walking them in step and yielding one result per
 * step. The variants cover many enumerables (through a heap), two enumerables, key-based joins,
 * and observable or enumerable streams grouped by a projection. The stream variants keep the
 * latest item per key in a dictionary that persists across calls of the accumulator. The It and
 * ItComparer helpers let the heap order enumerators by their current element, with exhausted ones
 * last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace RalteRo.Util.Linq {

	public static class ZipOrderedExtensions {

		/// <summary>
		/// The heap holds every source ordered by its current element. Each pass takes the smallest
		/// and any sources tied with it, yields one result built from every source's current value,
		/// then advances only those taken. For example, with [1,3] and [2,3] it yields (1,2),
		/// (3,2), (3,3) and stops once the minimum is exhausted.
		/// </summary>
		public static IEnumerable<TResult>
		ZipOrdered<TElement,TResult>(
			this IEnumerable<IEnumerable<TElement>> parents,
			Func<IEnumerable<TElement>,TResult> resultSelector,
			IComparer<TElement> comparer = default,
			Func<IEnumerator<TElement>,int,TElement> defaultTo = default
		) {

			comparer ??= Comparer<TElement>.Default;

			var itComparer = new ItComparer<TElement>(comparer);
			var heap = new C5.IntervalHeap<It<TElement>>(itComparer, C5.MemoryType.Normal);
			var its = parents.Select(x => new It<TElement>(x)).ToList();

			try {
				heap.AddAll(its);

				It<TElement> min;
				// ItComparer puts exhausted sources last, so a minimum without a value means every
				// source is exhausted.
				while(!heap.IsEmpty && (min = heap.DeleteMin()).HasCurrent) {

					var ties = new LinkedList<It<TElement>>();
					// Exhausted sources compare greater than a min that has a value, so only
					// sources holding an equal element join the ties.
					while(!heap.IsEmpty && itComparer.Compare(heap.FindMin(), min) == 0) {
						var it = heap.DeleteMin();
						ties.AddLast(it);
					}

					// Once a source is exhausted, without defaultTo there is no value to stand in
					// for it, so the sequence ends.
					if(defaultTo == null && its.Any(x => !x.HasCurrent))
						yield break;

					// The argument is a deferred Select, so it reads each source's current value
					// when resultSelector enumerates it, before the sources advance below.
					yield return resultSelector(its.Select((x, i) => x.HasCurrent ? x.Current : defaultTo(x, i)));

					// min and the ties were removed from the heap, so the iterators here must be
					// re-added or they would drop out of the merge.
					foreach(var it in ties.Prefix(min)) {
						if(it.HasCurrent)
							it.MoveNext();
						heap.Add(it);
					}
				}
			} finally {
				// Runs whether the sequence finishes, stops early, or the caller abandons
				// enumeration, so every source enumerator is released.
				foreach(var it in its)
					it.Dispose();
			}
		}

		/// <summary>
		/// Yields a pair for every step, then advances the side whose current value is smaller by
		/// comparer, or both sides on a tie. With [1,4] and [2,3] under subtraction it yields
		/// (1,2), (4,2), (4,3), then stops because the second side cannot advance.
		/// </summary>
		public static IEnumerable<TResult>
		ZipOrdered<T1,T2,TResult>(
			this IEnumerable<T1> t1
			,IEnumerable<T2> t2
			,Func<T1,T2,TResult> resultSelector
			,Func<T1,T2,int> comparer
		) {

			using(var enum1 = t1.GetEnumerator())
			using(var enum2 = t2.GetEnumerator()) {

				if(!enum1.MoveNext())
					yield break;

				if(!enum2.MoveNext())
					yield break;

				while(true) {
					yield return resultSelector(enum1.Current,enum2.Current);
					int c = comparer(enum1.Current,enum2.Current);
					if(
						(c < 0 && !enum1.MoveNext()) ||
						(c > 0 && !enum2.MoveNext()) ||
						(c == 0 && (!enum1.MoveNext() || !enum2.MoveNext()))
					)
						yield break;
				}
			}

		}

		/// <summary>
		/// A merge join over inputs sorted by key: only equal keys produce a result, and the side
		/// with the smaller key advances. Duplicate keys pair one to one, so outer keys [1,1]
		/// against inner [1] yield a single result.
		/// </summary>
		public static IEnumerable<TResult>
		JoinOrdered<TOuter,TInner,TKey,TResult>(
			this IEnumerable<TOuter> t1,
			IEnumerable<TInner> t2,
			Func<TOuter, TKey> outerKeySelector,
			Func<TInner, TKey> innerKeySelector,
			Func<TOuter, TInner, TResult> resultSelector,
			IComparer<TKey> comparer = default
		) {

			comparer ??= Comparer<TKey>.Default;

			using(var enum1 = t1.GetEnumerator())
			using(var enum2 = t2.GetEnumerator()) {

				if(!enum1.MoveNext())
					yield break;

				if(!enum2.MoveNext())
					yield break;

				//these keys will only refresh once their respective enumerators move next.
				var outerKey = outerKeySelector(enum1.Current);
				var innerKey = innerKeySelector(enum2.Current);

				while(true) {

					var c = comparer.Compare(outerKey, innerKey);

					if(c < 0) {
						if(!enum1.MoveNext())
							yield break;
						outerKey = outerKeySelector(enum1.Current);
					} else if(c > 0) {
						if(!enum2.MoveNext())
							yield break;
						innerKey = innerKeySelector(enum2.Current);
					} else {
						yield return resultSelector(enum1.Current, enum2.Current);
						//since same key, both will move to avoid repetition of results
						if(!enum1.MoveNext() || !enum2.MoveNext())
							yield break;
						outerKey = outerKeySelector(enum1.Current);
						innerKey = innerKeySelector(enum2.Current);
					}
				}
			}
		}

        /// <summary>
        /// Each item updates the latest item for its projection key. Before that, a result is
        /// emitted from the dictionary if at least one other key exists and all other keys hold
        /// items smaller than the new one.
        /// </summary>
        public static IObservable<TResult>
		ZipOrdered<TSource, TProjection, TResult>(
           this IObservable<TSource> source,
           Func<TSource, TProjection> projection,
           Func<IDictionary<TProjection,TSource>, TResult> resultSelector,
           IComparer<TSource> elementComparer = null,
           IEqualityComparer<TProjection> projectionComparer = null,
           bool assertProgress = true
       ) {

            elementComparer ??= Comparer<TSource>.Default;
            projectionComparer ??= EqualityComparer<TProjection>.Default;

            // Created once per call, so every subscription to the returned observable reads and
            // writes this same dictionary.
            var last = new Dictionary<TProjection,TSource>(projectionComparer);

            return source
                .Scan(new ZipOrderedAccumulator<bool,TResult>(false,default), acc)
                .Where(x => x.emit)
                .Select(x => x.value)
                .Concat(
                    Observable.Generate(last
                        , x => x.Any()
                        , x => x
                        , x => { var r = resultSelector(x); x.Clear(); return r; }
                    )
                );

            ZipOrderedAccumulator<bool,TResult> acc(ZipOrderedAccumulator<bool,TResult> acc, TSource item) {

                var key = projection(item);

                // With assertProgress, each key's items must strictly increase. An equal or
                // earlier item throws.
                if(assertProgress && last.TryGetValue(key, out var other))
                    if(elementComparer.Compare(other, item) >= 0)
                        throw new InvalidOperationException("GroupZip requires progression");

                var others = last
					.Where( x => !projectionComparer.Equals(key,x.Key))
					.Select(x => x.Value)
					.PeekAny()
				;

                bool emit = others.Any()
                    && others.All(x => elementComparer.Compare(x, item) < 0);

                // resultSelector sees the dictionary before the current item is stored, so the
                // emitted result reflects the latest items up to the previous step.
                ZipOrderedAccumulator<bool,TResult> result = new(
                    emit,
                    emit switch {
                        false => default,
                        true => resultSelector(last)
                    }
                );

                last[key] = item;

                return result;
            }

        }

        /// <summary>
        /// Same accumulation as the observable form, but resultSelector also receives the item that
        /// triggered the emission. The Postfix call adds a result built from last and endMarker.
        /// </summary>
        public static IEnumerable<TResult>
		ZipOrdered<TSource,TProjection,TResult>(
           this IEnumerable<TSource> source,
           Func<TSource,TProjection> projection,
           Func<IDictionary<TProjection,TSource>,TSource,TResult> resultSelector,
           IComparer<TSource> elementComparer = default,
           IEqualityComparer<TProjection> projectionComparer = default,
           TSource endMarker = default,
           bool assertProgress = true
		) {

			elementComparer ??= Comparer<TSource>.Default;
            projectionComparer ??= EqualityComparer<TProjection>.Default;

            var last = new Dictionary<TProjection,TSource>(projectionComparer);

            return source
				.Scan(new ZipOrderedAccumulator<bool,TResult>(false,default), acc)
				.Where(x => x.emit)
				.Select(x => x.value)
                .Postfix(()
                    => resultSelector(
                        last,
                        endMarker
                    )
                )
            ;

            ZipOrderedAccumulator<bool,TResult> acc(ZipOrderedAccumulator<bool,TResult> acc,TSource item) {

                var key = projection(item);

                if(assertProgress && last.TryGetValue(key, out var other))
                    if(elementComparer.Compare(other, item) >= 0)
                        throw new InvalidOperationException("GroupZip requires progression");

                var others = last.Where(x => !projectionComparer.Equals(key,x.Key)).Select(x => x.Value).PeekAny();

                bool emit = others.Any()
                    && others.All(x => elementComparer.Compare(x, item) < 0);

                ZipOrderedAccumulator<bool,TResult> result = new(
                    emit,
                    emit switch {
                        false => default,
                        true =>
                            resultSelector(
                                last,
                                item
                            )
                    }
                );

                last[key] = item;

                return result;
            }

        }

		/// <summary>
		/// Wraps an enumerator and primes it in the constructor. HasCurrent therefore tells whether
		/// Current holds a real value, without a separate first call to MoveNext.
		/// </summary>
		internal class It<T>
		: IDisposable
		, IEnumerator<T> {

            protected IEnumerator<T> Enumerator;

            public bool HasCurrent;

			public It(IEnumerable<T> it) {
                Enumerator = it.GetEnumerator();
                HasCurrent = Enumerator.MoveNext();
			}

            protected void Dispose (bool disposing)
            {
                try {
                    if(Enumerator != null)
                        Enumerator.Dispose();
                } finally {
                    // Nulled so a second Dispose does nothing. Any later MoveNext or Reset will
                    // fail.
                    Enumerator = null!;
                }
			}

			public void Dispose(){
				GC.SuppressFinalize(this);
                Dispose(true);
			}

			~It() => Dispose(false);

			public bool MoveNext() {
                HasCurrent = Enumerator.MoveNext();
                return HasCurrent;
			}

			public void Reset() {
				Enumerator.Reset();
                HasCurrent = Enumerator.MoveNext();
			}
			/// <summary>
			/// Returns default once exhausted, so callers must check HasCurrent to tell a real
			/// default value apart.
			/// </summary>
			public T Current => HasCurrent ? Enumerator.Current : default;

			object System.Collections.IEnumerator.Current => Current;

        }

		internal class ItComparer<T> : IComparer<It<T>> {
			private readonly IComparer<T> _parentComparer;
			public ItComparer(IComparer<T> parentComparer) => _parentComparer = parentComparer;
			public int Compare(It<T> x, It<T> y) {
				// Exhausted iterators sort after any that still have a value, and two exhausted
				// ones compare equal.
				if(!x.HasCurrent) return y.HasCurrent ? 1 :0;
				else if(!y.HasCurrent) return -1;
				return _parentComparer.Compare(x.Current, y.Current);
			}
		}

	}

    /// <summary>
    /// A lookup with no groupings: Count is 0, Contains is false, and any key gives an empty
    /// sequence. The constructor is protected, so Default is the shared instance.
    /// </summary>
    public class EmptyLookup<TKey, TElement> : ILookup<TKey, TElement> {

	     public static EmptyLookup<TKey, TElement> Default = new();

		public int Count
			=> 0;

		public bool Contains(TKey key)
			=> false;

		public IEnumerable<TElement> this[TKey key]
			=> Enumerable.Empty<TElement>();

		protected EmptyLookup() { }

		public IEnumerator<IGrouping<TKey, TElement>> GetEnumerator()
			{ yield break; }

		IEnumerator IEnumerable.GetEnumerator()
			=> GetEnumerator();

    }

}
