/*
 * A Linq complement
 * */
using System;

// ReSharper disable MergeConditionalExpression
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RalteRo.Util.Linq
{
	/// <summary>
	///  LINQ Utility class
	/// </summary>
	public static class Utility
	{
		/// <summary>
		///   Converts to a hash set.
		/// </summary>
		/// <typeparam name="T">
		///   The element type of the source.
		/// </typeparam>
		/// <param name="items">
		///   The items.
		/// </param>
		/// <returns>
		///   A new hash set with objects from the source
		/// </returns>
		public static HashSet<T> ToHashSet<T>(this IEnumerable<T> items, IEqualityComparer<T> comparer = null)
		{
			return comparer != null ? new HashSet<T>(items, comparer) : new HashSet<T>(items);
		}

		public static HashSet<T> ToHashSet<TSource, T>(this IEnumerable<TSource> items, Func<TSource, T> elementSelector, IEqualityComparer<T> comparer = null)
		{
			return items.Select(elementSelector).ToHashSet(comparer);
		}

		public static IEnumerable<T> RemovedFrom<T>(this ISet<T> removeThese, IEnumerable<T> items)
		{
			return items.Where(x => !removeThese.Contains(x));
		}

		/// <summary>
		/// Copies the items to the specified array
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="src">The array.</param>
		/// <param name="dst">The destination.</param>
		/// <param name="dstOffset">The destination offset.</param>
		/// <param name="srcOffset">The source offset.</param>
		/// <param name="count">The count.</param>
		/// <param name="srcStep">The source step.</param>
		/// <returns>Number of items copied.</returns>
		public static int CopyTo<T>(this T[] src, T[] dst
			, int dstOffset = 0
			, int srcOffset = 0
			, int count = -1
			, int srcStep = 1)
		{
			if ( src == null ) return 0;
			if ( dst == null ) throw new ArgumentNullException(nameof(dst));
			if ( dstOffset < 0 )
			{
				throw new ArgumentOutOfRangeException(nameof(dstOffset), dstOffset, "cannot be negtive for arrays");
			}
			if ( srcOffset < 0 )
			{
				throw new ArgumentOutOfRangeException(nameof(srcOffset), srcOffset, "cannot be negtive for arrays");
			}
			if ( srcStep <= 0 )
			{
				throw new ArgumentOutOfRangeException(nameof(srcStep), srcStep, "cannot be <= 0");
			}
			// Each source element after srcOffset is one step apart, so the source yields
			// ceil((Length - srcOffset) / srcStep) items; the "- 1 + srcStep" term rounds that
			// division up. Example: Length 10, srcOffset 1, srcStep 3 gives (10-1-1+3)/3 = 3,
			// picking indices 1, 4 and 7. The destination room caps the count.
			int dstCount = System.Math.Min((src.Length - srcOffset - 1 + srcStep) / srcStep, dst.Length - dstOffset);
			int copyCount = count < 0 ? dstCount : System.Math.Min(count, dstCount);
			// An offset past either end makes dstCount zero or negative; that value is returned
			// unchanged, so callers may see a negative result rather than an exception.
			if ( copyCount <= 0 ) return copyCount;
			// Only a unit step can use Array.Copy, which moves a contiguous range; any other step
			// needs the indexed loop below.
			if ( srcStep == 1 )
			{
				System.Array.Copy(src, srcOffset, dst, dstOffset, copyCount);
				return copyCount;
			}
			for ( int i = 0; i < copyCount; i++ )
			{
				dst[dstOffset + i] = src[srcOffset + i * srcStep];
			}
			return copyCount;
		}

		/// <summary>
		///         Copies elements from this enumerable sequence to the specified array.
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="array">The destination.</param>
		/// <param name="dstOffset">The destination offset.</param>
		/// <param name="srcOffset">The source offset.</param>
		/// <param name="count">The count.</param>
		/// <param name="srcStep">Skip this integer after every operation</param>
		/// <returns>Number of items copied.</returns>
		public static int CopyTo<T>(this IEnumerable<T> items
			, T[] array
			, int dstOffset = 0
			, int srcOffset = 0
			, int count = -1
			, int srcStep = 1)
		{
			if ( items == null ) return 0;
			if ( array == null ) throw new ArgumentNullException(nameof(array));
			if ( srcStep <= 0 ) throw new NotSupportedException("Cannot copy in negative steps <= 0");
			// Arrays are routed to the array overload so offsets are checked and unit steps use
			// Array.Copy. The cast to T[] throws for an array whose runtime element type is not
			// exactly T.
			if ( items is Array srcArray ) return CopyTo((T[])srcArray, array, dstOffset, srcOffset, count, srcStep);

			ICollection<T> coll = items as ICollection<T>;
			// ICollection.CopyTo copies the whole collection from index zero, so it is only used
			// when no offset, partial count or step is asked for.
			if ( coll != null && srcOffset == 0 && (count < 0 || count == coll.Count) && srcStep == 1 )
			{
				coll.CopyTo(array, dstOffset);
				return coll.Count;
			}

			// Offsets are applied by skipping, which works on any sequence. A negative offset is
			// rejected only on this path.
			if ( srcOffset != 0 )
			{
				if ( srcOffset < 0 )
				{
					throw new NotSupportedException("srcOffset < 0 not supported for IEnumerable items");
				}
				items = items.Skip(srcOffset);
			}

			// Offset is applied before step, so stepping starts counting at the first item after
			// the skipped ones. Take comes last, so count limits the number of items written, not
			// the number read.
			if ( srcStep != 1 ) items = items.Step(srcStep);
			if ( count >= 0 ) items = items.Take(count);

			int realCount = 0;
			// Writes are not checked against the array length. An IndexOutOfRangeException is
			// thrown once dstOffset plus the number of items passes the end, after earlier items
			// have already been written.
			foreach ( var item in items ) array[dstOffset + realCount++] = item;
			return realCount;
		}

		/// <summary>
		///         Copies elements from this enumerable sequence to the specified array.
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="src">The items.</param>
		/// <param name="dst">The destination.</param>
		/// <param name="dstOffset">The destination offset.</param>
		/// <param name="srcOffset">The source offset.  This cannot be <c>&gt; 0</c> on a non-sized source sequence</param>
		/// <param name="count">The count.</param>
		/// <param name="srcStep">Skip this integer after every operation</param>
		/// <returns>Number of items actually copied</returns>
		public static int CopyTo<T>(this IEnumerable<T> src, IList<T> dst
			, int dstOffset = 0
			, int srcOffset = 0
			, int count = -1
			, int srcStep = 1)
		{
			if ( src == null ) return 0;
			if ( dst == null ) throw new ArgumentNullException(nameof(dst));
			if ( srcStep <= 0 ) throw new NotSupportedException("Cannot copy in negative steps <= 0");
			// A T[] destination goes to the array overload so it can use Array.Copy or
			// ICollection.CopyTo when possible.
			if ( dst is T[] array ) return src.CopyTo(array, dstOffset, srcOffset, count, srcStep);
			// A negative srcOffset is not rejected here; Skip treats it as zero.
			if ( srcOffset != 0 ) src = src.Skip(srcOffset);
			if ( srcStep != 1 ) src = src.Step(srcStep);
			if ( count >= 0 ) src = src.Take(count);

			int realCount = 0;
			// The IList indexer is used, so the destination must already hold dstOffset + count
			// items; this never appends.
			foreach ( var item in src ) dst[dstOffset + realCount++] = item;
			return realCount;
		}

		/// <summary>
		///         Elements to array.
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="length">The length.</param>
		/// <returns>As array</returns>
		public static T[] ToArray<T>(this IEnumerable<T> items, int offset, int length)
		{
			// Skip with a negative offset skips nothing, and a negative length means take
			// everything that remains.
			if ( offset != 0 )
			{
				items = items.Skip(offset);
			}
			if ( length >= 0 )
			{
				items = items.Take(length);
			}
			return items.ToArray();
		}
		/// <summary>
		///   Causes all items to enumerated for side effects
		/// </summary>
		/// <typeparam name="T">Source item type</typeparam>
		/// <param name="items">The Items</param>
		public static void Force<T>(this IEnumerable<T> items)
		{
			if ( items == null ) return;
			// LongCount is used only to drive enumeration to the end. For an ICollection it may
			// return the Count without enumerating, so no side effects run.
			items.LongCount();
		}

		/// <summary>
		/// Each full window is a new list and is never modified after it is yielded, so callers may
		/// keep it. A windowSize of zero or less never matches the count, so the whole input comes
		/// back as one final window.
		/// </summary>
		public static IEnumerable<IList<T>> Window<T>(this IEnumerable<T> items, int windowSize, bool skipUnaligned = false)
		{
			using(var it = items.GetEnumerator())
			{
				var window = new List<T>(System.Math.Max(windowSize, 0));
				while(it.MoveNext())
				{
					window.Add(it.Current);
					if(window.Count == windowSize)
					{
						yield return window;
						// A fresh list is made instead of clearing the old one, because a caller
						// may still hold the window that was just yielded.
						window = new List<T>(windowSize);
					}
				}
				// A partial last window is returned unless skipUnaligned is set. An empty source
				// yields nothing.
				if ( window.Count > 0 && !skipUnaligned ) yield return window;
			}
		}
		/// <summary>
		///         Steps the specified iteams skips by this amount.
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="step">The step.</param>
		/// <returns>IEnumerable&lt;T&gt;.</returns>
		/// <exception cref="ArgumentNullException">req</exception>
		/// <exception cref="ArgumentException">step</exception>
		public static IEnumerable<T> Step<T>(this IEnumerable<T> items, int step = 1)
		{
			// Because this is an iterator, these argument checks only run when enumeration starts,
			// not when Step is called.
			if ( items == null ) throw new ArgumentNullException("items");
			if ( step <= 0 ) throw new ArgumentException("Cannot step <= 0");
			// The counter is an unsigned 64-bit value, so very long sequences do not overflow it.
			// Items at positions 0, step, 2*step and so on are yielded. Example: step 3 over a..g
			// yields a, d, g.
			var ustep = (ulong)step;
			using ( var it = items.GetEnumerator() )
			{
				UInt64 count = 0;
				while (it.MoveNext())
				{
					if ( count++ % ustep == 0 ) yield return it.Current;
				}
			}
		}


		/// <summary>
		///         Enumerates the items with control over range
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="items">The item.</param>
		/// <param name="offset">The skip count</param>
		/// <param name="count">The take count</param>
		/// <param name="step">numbers to skip each enumeration</param>
		/// <exception cref="ArgumentOutOfRangeException">offset</exception>

		public static IEnumerable<T> Enumerate<T>(this IEnumerable<T> items, int offset = 0, int count = -1, int step = 1)
		{
			if ( offset != 0 )
			{
				if ( offset < 0 )
				{
					throw new ArgumentOutOfRangeException(nameof(offset), offset, "offset cannot be < 0");
				}
				items = items.Skip(offset);
			}
			// A step of zero or less is passed on to Step, which throws on first enumeration
			// rather than here.
			if ( step != 1 ) items = items.Step(step);
			if ( count >= 0 ) items = items.Take(count);
			return items;
		}
		/// <summary>
		///         Iterates the provides an index for each item.
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="action">The action.</param>
		/// <returns>The number of items iterated.</returns>

		public static int ForEach<T>(this IEnumerable<T> items, Action<T,int> action)
		{
			int i = 0;
			using( var e = items.GetEnumerator() )
			{
				while (e.MoveNext()) action(e.Current, i++);
			}
			return i;
		}


		/// <summary>
		///         Iterates the items
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="action">The action.</param>
		/// <returns>The number of items iterated.</returns>
		public static int ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			// The index overload does the counting, so both overloads return the number of items
			// visited.
			return items.ForEach(delegate(T x, int i) { action(x); });
		}

		/// <summary>
		///         Scans the specified items like aggregate but yields each result as it goes.
		/// </summary>
		/// <typeparam name="TSource">Source item type</typeparam>
		/// <typeparam name="TAccumulate">Accumulated item type</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="seed">The seed.</param>
		/// <param name="accumulate">The accumulate.</param>
		/// <returns>IEnumerable&lt;TAccumulate&gt;.</returns>

		public static IEnumerable<TAccumulate> Scan<TSource, TAccumulate>(this IEnumerable<TSource> items, TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> accumulate)
		{
			foreach ( var item in items )
			{
				// The seed itself is never yielded; each output already includes the current item.
				// An empty input yields nothing.
				seed = accumulate(seed, item);
				yield return seed;
			}
		}

		/// <summary>
		/// Adds each item of the items to this collection.
		/// </summary>
		/// <typeparam name="TAdd">item add type</typeparam>
		/// <typeparam name="T">collection item type</typeparam>
		/// <param name="list">this collection</param>
		/// <param name="items">items to add</param>
		/// <exception cref="System.NotSupportedException">The collection is marked read-only</exception>

		public static void AddAll<T, TAdd>(this ICollection<T> list, IEnumerable<TAdd> items)
			where TAdd : T
		{
			foreach(var item in items) list.Add(item);
		}

	
		/// <summary>
		/// Adds each item of the items to the dictionary
		/// </summary>
		/// <typeparam name="TKey1">The type of the key1.</typeparam>
		/// <typeparam name="TKey2">The type of the key2.</typeparam>
		/// <typeparam name="TValue2">The type of the value2.</typeparam>
		/// <typeparam name="TValue1">The type of the value1.</typeparam>
		/// <param name="dict">this dictionary</param>
		/// <param name="items">items to add</param>
		/// <returns>the destination</returns>
		/// <exception cref="System.ArgumentException">An element with the same key already exists in the System.Collections.Generic.IDictionary`2.</exception>
		/// <exception cref="System.NotSupportedException">The <see cref="T:System.Collections.Generic.IDictionary`2"/> is read-only.</exception>

		public static IDictionary<TKey1,TValue1> AddAll<TItem,TKey1, TValue1, TKey2, TValue2>(this IDictionary<TKey1, TValue1> dict
			, IEnumerable<TItem> items
			, Func<TItem, TKey2> key
			, Func<TItem, TValue2> value)
			where TKey2 : TKey1
			where TValue2 : TValue1
		{
			// IDictionary.Add throws on a duplicate key. Items added before the duplicate remain
			// in the dictionary.
			foreach ( var item in items ) dict.Add(key(item), value(item));
			return dict;
		}

		/// <summary>
		/// Adds each item of the items to the dictionary
		/// </summary>
		/// <typeparam name="TKey1">The type of the key1.</typeparam>
		/// <typeparam name="TKey2">The type of the key2.</typeparam>
		/// <typeparam name="TValue2">The type of the value2.</typeparam>
		/// <typeparam name="TValue1">The type of the value1.</typeparam>
		/// <param name="dict">this dictionary</param>
		/// <param name="items">items to add</param>
		/// <returns>the destination</returns>
		/// <exception cref="System.ArgumentException">An element with the same key already exists in the System.Collections.Generic.IDictionary`2.</exception>
		/// <exception cref="System.NotSupportedException">The <see cref="T:System.Collections.Generic.IDictionary`2"/> is read-only.</exception>

		public static IDictionary<TKey1, TValue1> AddAll<TKey1, TValue1, TKey2, TValue2>(this IDictionary<TKey1, TValue1> dict,IEnumerable<KeyValuePair<TKey2,TValue2>> items)
			where TKey2 : TKey1
			where TValue2 : TValue1
		{
			return dict.AddAll(items, (x)=>x.Key, (x) => x.Value);
		}


		/// <summary>
		///         Empties if null.
		/// </summary>
		/// <typeparam name="T">Type to cast</typeparam>
		/// <param name="items">The items.</param>
		/// <returns>IEnumerable&lt;T&gt;.</returns>
		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> items)
		{
			// This only replaces a null reference. A sequence that is already empty is returned as
			// is.
			return items ?? Enumerable.Empty<T>();
		}

		/// <summary>
		///         Fills the specified content.
		/// </summary>
		/// <typeparam name="T">element type to fill</typeparam>
		/// <param name="array">The array.</param>
		/// <param name="content">
		///         The content.
		/// </param>
		/// <param name="index">The index.</param>
		/// <param name="count">The count in element items</param>
		/// <returns>actual number of items copied.</returns>
		/// <remarks>
		///         Can not be used on generic value types
		/// </remarks>

		public static int Fill<T>(this T[] array, T content, int index = 0, int count = -1)
		{
			if ( array == null ) return 0;
			// When count is omitted, it fills from index to the end of the array.
			if ( count < 0 ) count = array.Length - index;
			if ( count <= 0 ) return 0;
			// The first slot is written directly, then each Array.Copy doubles the filled prefix.
			// Example: count 10 copies 1, 2 and 4 items, reaching 8, and the final copy below adds
			// the remaining 2.
			array[index] = content;
			int i = 1;
			// Copying from the already-filled prefix means the number of copy calls grows with
			// log2(count) instead of count.
			for ( ; i <= count / 2; i *= 2 ) Array.Copy(array, index, array, index + i, i);
			// The last partial copy fills the rest; the return value is count, the items written.
			if ( i < count ) Array.Copy(array, index, array, index + i, count - i);
			return count;
		}

		/// <summary>
		///         Fills the specified content.
		/// </summary>
		/// <typeparam name="T">element type to fill</typeparam>
		/// <param name="array">The array.</param>
		/// <param name="content">
		///         The content.
		/// </param>
		/// <returns>actual number of items copied.</returns>
		/// <remarks>
		///         Can not be used on generic value types
		/// </remarks>

		public static int Fill<T>(this T[] array, T content)
		{
			return Fill(array, content, 0, -1);
		}

		/// <summary>
		///         Does a table wide copy of the item to the whole table
		/// </summary>
		/// <typeparam name="T">element type to fill</typeparam>
		/// <param name="array">The array.</param>
		/// <param name="value">The value.</param>
		/// <returns>actual number of items copied on the last copy operation</returns>
		public static int Fill<T>(this T[,] array, T value)
		{
			// Buffer.BlockCopy works on bytes, so this needs a primitive element type with a fixed
			// size; the same doubling as the one-dimensional Fill is applied over the flat
			// row-major layout.
			int size = array.GetLength(0) * array.GetLength(1);
			if ( size == 0 ) return 0;
			array[0, 0] = value;
			// Offsets below are byte offsets, each item index multiplied by this element size.
			var elementSize = Types.MarshalSizeOf(typeof(T));
			int i = 1;
			for ( ; i <= size / 2; i *= 2 )
			{
				Buffer.BlockCopy(array, 0, array, i * elementSize, i * elementSize);
			}
			if ( i < size ) Buffer.BlockCopy(array, 0, array, i * elementSize, (size - i) * elementSize);
			return i;
		}


		/// <summary>
		/// Fills the specified List.
		/// </summary>
		/// <typeparam name="T">Item type</typeparam>
		/// <param name="list">The list.</param>
		/// <param name="content">the content</param>
		/// <param name="index">The index.</param>
		/// <param name="count">The count in item items</param>
		/// <returns>actual number of items copied.</returns>
		public static int Fill<T>(this IList<T> list, T content, int index = 0, int count = -1)
		{
			if ( list == null ) return 0;
			// A zero count returns at once. A negative count means "to the end of the list" and is
			// resolved by the length calculation below.
			if ( count == 0 ) return 0;
			var typedList = list as T[];
			// Arrays are handed to the doubling array Fill, which also returns the number of items
			// written.
			if ( typedList != null ) return typedList.Fill(content, index, count);
			// Takes the length as the requested count, or all that remain from index, and clamps
			// it at zero so an index past the end writes nothing.
			int len = System.Math.Max(System.Math.Min((count < 0 ? Int32.MaxValue : count), list.Count - index), 0);
			if ( len > 0 )
			{
				for ( int i = 0; i < len; i++ )
				{
					list[index + i] = content;
				}
			}
			return len;
		}


		/// <summary>
		/// Prepends a prefix without moving the order of the items.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items">The items.</param>
		/// <param name="prefix">The prefix.</param>
		/// <returns></returns>
		public static IEnumerable<T> Prefix<T>(this IEnumerable<T> items, T prefix)
		{
			// The prefix is yielded even when items is null, so the result always has at least one
			// element.
			yield return prefix;
			if ( items == null ) yield break;
			foreach ( var item in items ) yield return item;

		}

		/// <summary>
		/// Appends a postfix at the end of the sequence.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items">The list of item.</param>
		/// <param name="postfix">The postfix.</param>
		/// <returns></returns>
		public static IEnumerable<T> Postfix<T>(this IEnumerable<T> items
			, T postfix)
		{
			if ( items != null )
			{
				foreach ( var item in items ) yield return item;
			}
			// The postfix is yielded even when items is null.
			yield return postfix;
		}

		/// <summary>
		/// Appends a postfix at the end of the sequence.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items">The list of item.</param>
		/// <param name="postfix">The postfix.</param>
		/// <returns></returns>
		public static IEnumerable<T> Postfix<T>(this IEnumerable<T> items, Func<T> postfix)
		{
			if ( items != null )
			{
				foreach ( var item in items ) yield return item;
			}
			// The factory runs only after the source is fully enumerated, and only if enumeration
			// gets this far.
			yield return postfix();
		}

		/// <summary>
		/// Returns the first item that matches the query
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items">The sequence of item.</param>
		/// <param name="predicate">The prediate to use to query.</param>
		/// <param name="defaultTo">The item to use when it is not found.</param>
		/// <returns></returns>
		public static T FirstOrDefault<T>(this IEnumerable<T> items, Func<T, bool> predicate, T defaultTo)
		{
			// Stops at the first match, so the rest of the sequence is not enumerated.
			foreach ( var o in items.Where(predicate) ) return o;
			return defaultTo;
		}


		/// <summary>
		/// Retyurns the single return item or a default.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source">The source.</param>
		/// <param name="defaultTo">if query is empty, return this</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">source</exception>
		/// <exception cref="System.InvalidOperationException"></exception>
		public static T SingleOrDefault<T>(this IEnumerable<T> source, T defaultTo)
		{
			if ( source == null ) throw new ArgumentNullException("source");
			using ( var e = source.GetEnumerator() )
			{
				if ( !e.MoveNext() ) return defaultTo;
				var temp = e.Current;
				// Exactly one item returns it and none returns defaultTo. A second item throws,
				// even if defaultTo was given.
				if ( e.MoveNext() ) throw new InvalidOperationException();
				return temp;
			}
		}

		/// <summary>
		/// Returns the index of the item. The query sequence is only enumerated until predicate matches.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items">The items.</param>
		/// <param name="predicate">The predicate.</param>
		/// <returns>The bitwise complement of the item count if the item is not found.</returns>

		public static int FirstIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
		{
			int seekingIndex = 0;
			using(var e = items.GetEnumerator())
			{
				while(e.MoveNext())
				{
					if(predicate(e.Current)) return seekingIndex;
					seekingIndex++;
				}
			}
			// The bitwise complement of the number of items scanned, which is always negative.
			// Example: five items with no match gives ~5 = -6, and an empty sequence gives -1.
			// This matches the Array.BinarySearch style of not-found result.
			return ~seekingIndex;
		}

		/// <summary>
		/// Returns the last index of the item. The query sequence is enumerated to end  regardless of predicate matching.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items">The items.</param>
		/// <param name="predicate">The predicate.</param>
		/// <returns>-1 if the item is not found.</returns>
		public static int LastIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
		{
			// Keeps only the latest match, so the whole sequence is always read.
			int lastIndex = -1;
			using(var e = items.GetEnumerator())
			{
				int seekingIndex = 0;
				while(e.MoveNext())
				{
					if(predicate(e.Current)) lastIndex = seekingIndex;
					seekingIndex++;
				}
			}
			return lastIndex;
		}

		/// <summary>
		/// Looks up the item by key
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dict">The dictionary.</param>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public static TValue LookupOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
		{
			TValue value;
			dict.TryGetValue(key, out value);
			// TryGetValue sets value to default(TValue) when the key is missing, so a missing key
			// and a stored default value look the same.
			return value;
		}

		/// <summary>
		/// Unify's two ordered collection
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list1">The List1.</param>
		/// <param name="list2">The List2.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns></returns>
		public static IEnumerable<T> MergeOrdered<T>(this IEnumerable<T> list1, IEnumerable<T> list2, Func<T,T,int> comparer)
		{
			using (var it1 = list1.GetEnumerator())
			using (var it2 = list2.GetEnumerator())
			{
				// Both inputs are assumed sorted by comparer. The output is only ordered if they
				// are; the inputs are not checked.
				bool i1HasItems = it1.MoveNext(), i2HasItems = it2.MoveNext();

				while(i1HasItems && i2HasItems ) // merge whilst we have items in both list
				{
					// On a tie, list1 goes first, so equal items keep list1-before-list2 order and
					// the merge is stable.
					if(comparer(it1.Current,it2.Current) <= 0)
					{
						yield return it1.Current;
						i1HasItems = it1.MoveNext();
					}
					else
					{
						yield return it2.Current;
						i2HasItems = it2.MoveNext();
					}
				}

				// Add any remaining items
				while(i1HasItems) // no items in list2
				{
					yield return it1.Current;
					i1HasItems = it1.MoveNext();
				}
				while(i2HasItems) // no items in list1
				{
					yield return it2.Current;
					i2HasItems = it2.MoveNext();
				}
			}
		}

		/// <summary>
		/// A fluent version of a dictionary add one
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dict">The dictionary.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static IDictionary<TKey, TValue> Set<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
		{
			// Add rather than the indexer, so setting a key that already exists throws.
			dict.Add(key, value);
			return dict;
		}

		/// <summary>
		/// Sets multiple key value pairs in a dictionary
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dict">The dictionary</param>
		/// <param name="items">The items.</param>
		public static void SetAll<TKey, TValue>(this IDictionary<TKey, TValue> dict, IEnumerable<KeyValuePair<TKey, TValue>> items)
		{
			// The indexer overwrites existing keys, so for a repeated key the last value wins.
			// This differs from AddAll, which throws.
			foreach ( var item in items ) dict[item.Key] = item.Value;
		}

		/// <summary>
		/// Sets multiple key value pairs in a dictionary
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <typeparam name="TSource">Item type to add</typeparam>
		/// <typeparam name="TKey2">The type of the key to return.</typeparam>
		/// <typeparam name="TValue2">The type of the value to return.</typeparam>
		/// <param name="dict">The dictionary</param>
		/// <param name="items">The items.</param>
		/// <param name="keySelector">The key selector.</param>
		/// <param name="valueSelector">The value selector.</param>

		public static void SetAll<TSource, TKey, TValue,TKey2, TValue2>(this IDictionary<TKey, TValue> dict
			, IEnumerable<TSource> items
			, Func<TSource, TKey2> keySelector
			, Func<TSource, TValue2> valueSelector
			)
		where TKey2 : TKey
		where TValue2 : TValue
		{
			foreach ( var item in items ) dict[keySelector(item)] = valueSelector(item);
		}

		/// <summary>
		/// Removes all items from the specified IDictionary that match the items enumeration values
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <typeparam name="TKey2">The type of the key2.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dict">The dictionary</param>
		/// <param name="items">The items to potentially remove</param>
		/// <param name="keySelector">The key selector from source type to destination key</param>
		/// <returns>number of keys actually removed</returns>
		/// <exception cref="System.NotSupportedException">The System.Collections.Generic.IDictionary`2 is read-only.-or-The hashset uses a fixed size (IsFixedSize) and cannot remove values</exception>
		public static int RemoveAll<TSource, TKey,TValue, TKey2>(this IDictionary<TKey, TValue> dict
			, IEnumerable<TSource> items
			, Func<TSource, TKey2> keySelector
			)
			where TKey2 : TKey
		{
			// Sum forces the whole items sequence and counts only the removals that actually
			// happened. Keys that are repeated or missing count as zero.
			return items.Sum(item => dict.Remove(keySelector(item)) ? 1 : 0);
		}

		/// <summary>
		///         Removes the specified keys from the dictionary
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dict">The dictionary</param>
		/// <param name="items">The items.</param>
		/// <returns>number of keys actually removed</returns>
		public static int RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dict,
			IEnumerable<TKey> items)
		{
			return items.Sum(item => dict.Remove(item) ? 1 : 0);
		}

		/// <summary>
		///         Removes all specified keys as defined by items in the source enumeration
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="set">The set.</param>
		/// <param name="items">The items.</param>
		/// <param name="keySelector">The key selector.</param>
		/// <returns>number of keys actually removed</returns>
		public static int RemoveAll<TSource, TKey>(this ISet<TKey> set,
			IEnumerable<TSource> items,
			Func<TSource, TKey> keySelector)
		{
			return items.Sum(item => set.Remove(keySelector(item)) ? 1 : 0);
		}

		/// <summary>
		///         Removes all the specified keys from a set using items of a specific type.
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="set">The set.</param>
		/// <param name="items">The items.</param>
		/// <returns>number of keys actually removed</returns>
		public static int RemoveAll<TSource, TKey>(this ISet<TKey> set,
			IEnumerable<TSource> items)
			where TSource : TKey
		{
			return items.Sum(item => set.Remove(item) ? 1 : 0);
		}
	

		/// <summary>
		/// Gets the value of a key in a dictionary or a default if it does not exist
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dict">The dictionary</param>
		/// <param name="key">The key.</param>
		/// <param name="defaultTo">The default to.</param>
		/// <returns>value for key or value for defaultTo</returns>
		public static TValue GetOrDefault<TKey,TValue>(this IDictionary<TKey,TValue> dict, TKey key, TValue defaultTo)
		{
			TValue value;
			if( !dict.TryGetValue(key, out value) ) return defaultTo;
			return value;
		}


		/// <summary>
		/// Gets the value of a key in the dictionary or produce a key using the given key
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dict">The dictionary.</param>
		/// <param name="key">The key.</param>
		/// <param name="defaultTo">The default to.</param>
		/// <returns>TValue.</returns>
		public static TValue GetOrProduce<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, Func<TKey, TValue> defaultTo)
		{
			TValue value;
			// The produced value is returned but not stored in the dictionary, so the factory runs
			// again on every miss.
			if ( !dict.TryGetValue(key, out value) ) return defaultTo(key);
			return value;
		}


		/// <summary>
		/// Transforms a acrhy into a flat list.
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <param name="direct">The acrhy.</param>
		/// <param name="root">The root.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>list of each item at each level</returns>
		public static IEnumerable<TSource> BreadthFirstFlatten<TSource>(this ILookup<TSource, TSource> direct, TSource root, IEqualityComparer<TSource> comparer=null)
		{
			return BreadthFirstFlatten(direct, new[] { root }, comparer: comparer);
		}

		/// <summary>
		/// Transformers a acrhy into a flat list.
		/// </summary>
		/// <typeparam name="TSource">The type of the t.</typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="direct">The acrhy.</param>
		/// <param name="root">The root.</param>
		/// <param name="selector">The selector</param>
		/// <param name="comparer"></param>
		/// <returns>list of each item at each level</returns>
		public static IEnumerable<TResult> BreadthFirstFlatten<TSource,TResult>(this ILookup<TSource, TSource> direct, TSource root, Func<TSource, int, TResult> selector, IEqualityComparer<TSource> comparer = null)
		{
			return direct.BreadthFirstFlatten(new[] { root }, selector, comparer);
		}

		/// <summary>
		/// Transforms an acrhy into a flat list.
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <param name="direct">The acrhy.</param>
		/// <param name="startFrom">The pending.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>list of each item at each level</returns>
		public static IEnumerable<TSource> BreadthFirstFlatten<TSource>(this ILookup<TSource, TSource> direct
			, IEnumerable<TSource> startFrom
			, IEqualityComparer<TSource> comparer = null)
		{
			return BreadthFirstFlatten<TSource, TSource>(direct, startFrom, (x, i) => x, comparer);
		}

		/// <summary>
		/// Projects an acrhy into a IEnumerable bruteforced to enumerated items.
		/// </summary>
		/// <typeparam name="TSource">The type of the t.</typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="direct">The acrhy.</param>
		/// <param name="startFrom">The pending.</param>
		/// <param name="selector">The selector</param>
		/// <param name="comparer"></param>
		/// <returns>list of each item at each level</returns>
		public static IEnumerable<TResult> BreadthFirstFlatten<TSource,TResult>(this ILookup<TSource, TSource> direct
			, IEnumerable<TSource> startFrom
			, Func<TSource, int, TResult> selector
			, IEqualityComparer<TSource> comparer = null)
		{
			// Both the level sets and the visited set use this comparer, so node identity follows
			// it.
			comparer = comparer ?? EqualityComparer<TSource>.Default;
			var seen = new HashSet<TSource>(comparer);
			// Start nodes are de-duplicated, so a root given twice is yielded once.
			var pending = startFrom.ToHashSet(comparer);
			var level = 0;
			// Each pass of the loop is one breadth level. level counts hops from the start set and
			// is handed to selector.
			while( pending.Any() )
			{
				foreach ( var childCandidate in  pending )
				{
					yield return selector(childCandidate, level);
					// Nodes are marked seen only as they are yielded, so a node reachable from two
					// nodes on the same level is collapsed only by the HashSet below. Cycles end
					// because seen nodes are filtered out.
					seen.Add(childCandidate);
				}
				level++;
				// The next level is built in full before anything from it is yielded. A node
				// missing from the lookup has an empty group, since ILookup returns an empty
				// sequence for an unknown key.
				pending = pending.SelectMany(x => direct[x]).Where(x => !seen.Contains(x)).ToHashSet(comparer);
			}
		}

		/// <summary>
		/// Generalized version of Max which chooses a set of items
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <typeparam name="TProjected">The type of the t projected.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="project">The project.</param>
		/// <param name="chooseThis">The choose this.</param>
		/// <param name="defaultTo">The default to.</param>
		/// <returns>T.</returns>
		/// <exception cref="System.InvalidOperationException">if enumeration is empty and default function was not specified.</exception>

		public static T Choose1<T,TProjected>(this IEnumerable<T> items, Func<T, TProjected> project, Func<TProjected,TProjected,bool> chooseThis, Func<T> defaultTo=null)
		{
			using(var e = items.GetEnumerator())
			{
				// An empty sequence throws unless defaultTo is given. A non-empty sequence never
				// calls defaultTo.
				if (!e.MoveNext())
				{
					if ( defaultTo == null ) throw new InvalidOperationException("Cannot choose from empty sequence");
					return defaultTo();
				}
				var current = e.Current;
				TProjected currentProjected = project(current);
				while( e.MoveNext() )
				{
					var me = e.Current;
					var pme = project(me);
					// chooseThis(currentBest, candidate) replaces the current best only when it
					// returns true. Strict comparisons therefore keep the first of tied items.
					if(chooseThis(currentProjected,pme))
					{
						current = me;
						currentProjected = pme;
					}
				}
				return current;
			}
		}

		/// <summary>
		/// Returns first item of lowest priority
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <typeparam name="TProject">The type of the t project.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="project">The project.</param>
		/// <param name="comparer">The comparer.</param>
		/// <param name="defaultTo">The default to.</param>
		/// <returns>T.</returns>

		public static T MinItem<T, TProject>(this IEnumerable<T> items, Func<T, TProject> project, IComparer<TProject> comparer=null, Func<T> defaultTo=null)
			where TProject:IComparable<TProject>
		{
			comparer = comparer ?? Comparer<TProject>.Default;
			// Replace only when strictly smaller, so on ties the first item wins.
			return items.Choose1(project, (o, n) => comparer.Compare(n, o) < 0, defaultTo);
		}

		/// <summary>
		/// Returns first item of the highest priority
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <typeparam name="TProject">The type of the t project.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="project">The project.</param>
		/// <param name="comparer">The comparer.</param>
		/// <param name="defaultTo">The default to.</param>
		/// <returns>T.</returns>
		public static T MaxItem<T,TProject>(this IEnumerable<T> items, Func<T, TProject> project, IComparer<TProject> comparer=null, Func<T> defaultTo=null)
			where TProject : IComparable<TProject>
		{
			comparer = comparer ?? Comparer<TProject>.Default;
			// Replace only when strictly larger, so on ties the first item wins.
			return items.Choose1(project, (o, n) => comparer.Compare(n, o) > 0, defaultTo);
		}

		/// <summary>
		/// Returns the max
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="items">The items.</param>
		/// <param name="selector">The number selector project.</param>
		/// <param name="defaultTo">The default number to.</param>
		/// <returns></returns>
		public static TResult Max<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector, Func<TResult> defaultTo)
		{
			var peekSource = items.PeekAny();
			// PeekAny is used so that checking for an empty source does not lose items of a
			// single-pass sequence before Max reads it.
			return peekSource.Any() ? peekSource.Max(selector) : defaultTo();
		}

		/// <summary>
		/// Returns first min item
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items">The items.</param>
		/// <param name="defaultTo">The default to.</param>
		/// <returns></returns>
		public static T MinItem<T>(this IEnumerable<T> items, Func<T> defaultTo = null) where T:IComparable<T>
		{
			return items.Choose1(t => t, (o, n) => Comparer<T>.Default.Compare(n, o) < 0,defaultTo);
		}

		/// <summary>
		/// Returns first max item
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items">The items.</param>
		/// <param name="defaultTo">The default to.</param>
		/// <returns></returns>
		public static T MaxItem<T>(this IEnumerable<T> items, Func<T> defaultTo=null) where T: IComparable<T>
		{
			return items.Choose1(t=>t, (o,n)=> Comparer<T>.Default.Compare(n,o) > 0,defaultTo);
		}

		/// <summary>
		/// Returns max top X items
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TProject"></typeparam>
		/// <param name="items">a sequence of items</param>
		/// <param name="amount">a number of max elements</param>
		/// <param name="project">a way to projec the item to a comparable object</param>
		/// <param name="comparer">a way to compare the projected items</param>
		/// <returns></returns>
		public static IEnumerable<T> TopItems<T,TProject>(this IEnumerable<T> items, int amount, Func<T,TProject> project, IComparer<TProject> comparer=null)
		{
			comparer = comparer ?? Comparer<TProject>.Default;
			// The heap keeps the best amount items seen so far. Its maximum under comparer is the
			// worst kept item, so a better newcomer can evict it.
			var queue = new C5.IntervalHeap<TopItem<T,TProject>>(amount, new TopItemComparer<T,TProject>(comparer));
			foreach(var item in items)
			{
				var pitem = project(item);
				// A newcomer is taken only if strictly below the current heap maximum, so on ties
				// the earlier item stays. With the default comparer this keeps the smallest
				// projections.
				if ( queue.Count < amount || comparer.Compare(queue.FindMax().Priority, pitem) > 0 )
				{
					// The heap is full here, so the worst kept item is dropped to keep its size at
					// amount.
					if(queue.Count >= amount) queue.DeleteMax();
					queue.Add(new TopItem<T,TProject>{Priority=pitem, Value=item});
				}
			}
			// The order in which the heap enumerates is not the sorted order, so the caller should
			// not rely on any ordering of the result.
			return queue.Select(x => x.Value);
		}

		/// <summary>
		///         return top items while enumerating itm in descending order.
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <typeparam name="TProject">
		///         The type of the t projected.
		/// </typeparam>
		/// <param name="items">The items.</param>
		/// <param name="amount">The amount.</param>
		/// <param name="project">The project.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>As per description</returns>
		public static IEnumerable<T> TopDescendingItems<T, TProject>(this IEnumerable<T> items, int amount, Func<T,TProject> project, IComparer<TProject> comparer=null)
		{
			comparer = comparer ?? Comparer<TProject>.Default;
			// Inverting the comparer makes TopItems keep the largest projections instead of the
			// smallest.
			return items.TopItems(amount, project, comparer.Invert());
		}

		/// <summary>
		///         Returns the top items in ascending order
		/// </summary>
		/// <typeparam name="T">The type of items</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="amount">The amount.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>As per title</returns>
		public static IEnumerable<T> TopItems<T>(this IEnumerable<T> items, int amount, IComparer<T> comparer = null)
		{
			return items.TopItems(amount, x => x, comparer);
		}

		/// <summary>
		///         return top items of items while enumerating in descending order.
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="amount">The amount.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>As per description</returns>
		public static IEnumerable<T> TopDescendingItems<T>(this IEnumerable<T> items, int amount, IComparer<T> comparer = null)
		{
			return items.TopDescendingItems(amount, x => x, comparer);
		}

		/// <summary>
		/// Maps to lookups.
		/// </summary>
		/// <typeparam name="TSource">The type of the t source.</typeparam>
		/// <typeparam name="TKey">The type of the t key.</typeparam>
		/// <typeparam name="TElement">The type of the t element.</typeparam>
		/// <param name="source">The source.</param>
		/// <param name="keySelector">The key selector.</param>
		/// <param name="elementSelector">The element selector.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>ILookup&lt;TKey, TElement&gt;.</returns>
		public static ILookup<TKey, TElement> ToLookupMany<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, IEnumerable<TElement>> elementSelector, IEqualityComparer<TKey> comparer=null)
		{
			comparer = comparer ?? EqualityComparer<TKey>.Default;
			// Each source item adds one lookup entry per element from elementSelector. An item
			// whose selector returns an empty sequence adds nothing for its key.
			return source.Select(x => new KeyValuePair<TKey, IEnumerable<TElement>>(keySelector(x), elementSelector(x)))
				.SelectMany(x => x.Value.Select(y => new KeyValuePair<TKey, TElement>(x.Key, y)))
				.ToLookup(x => x.Key, x => x.Value, comparer);
		}

		/// <summary>
		/// Inverts the specified items. Behavior is undefined if more than one key are the same in the key value pair.
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>TResult.</returns>
		public static IDictionary<TValue, TKey> Invert<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> items, IEqualityComparer<TValue> comparer=null)
		{
			comparer = comparer ?? EqualityComparer<TValue>.Default;
			// ToDictionary throws on a repeated value, since values become keys here.
			return items.ToDictionary(x => x.Value, x => x.Key, comparer);
		}

		/// <summary>
		/// Does the items contains all the items being checked for?
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <param name="container">The containing set.</param>
		/// <param name="contained">The values that need to be checked.</param>
		/// <returns>True if set contains all items.</returns>
		public static bool ContainsAll<T>(this IEnumerable<T> container, IEnumerable<T> contained)
		{
			// Except works on distinct items with the default equality, so repeats in contained
			// need only one match in container.
			return !contained.Except(container).Any();
		}

		/// <summary>
		/// Copies a buffer of items to a 2 dimensional array.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="src">The source array.</param>
		/// <param name="dst">The destination array.</param>
		/// <param name="rowIndex">Index of the row.</param>
		/// <param name="dstOffset">The destination to copy to.</param>
		/// <param name="srcOffset">The source to copy from .</param>
		/// <param name="count">The count.</param>
		/// <returns>The number of items copied</returns>
		public static int CopyTo<T>(this T[] src, T[,] dst, int rowIndex, int dstOffset = 0, int srcOffset = 0, int count = -1)
		{
			if ( count == 0 ) return 0;
			// src is not null-checked, so a null src throws here.
			if ( src.Length == 0 ) return 0;

			// copy destination table upper bounds
			var rowCount = dst.GetLength(0);
			// A row or offset outside the destination copies nothing, but negative values are not
			// rejected.
			if ( rowIndex >= rowCount ) return 0;
			var rowSize = dst.GetLength(1);
			if ( dstOffset >= rowSize ) return 0;

			var itemSize = Types.MarshalSizeOf(typeof(T));
			// Two-dimensional arrays are stored row-major, so row r starts at item r * rowSize.
			// Example: rowSize 4, rowIndex 2, dstOffset 1 gives item 9, or byte 36 for a 4-byte
			// item.
			var dstItemIndex = (rowSize * rowIndex) + dstOffset;
			var dstByteIndex = dstItemIndex * itemSize;
			var srcByteIndex = srcOffset * itemSize;
			// Capped at the rest of the row, but not at the items left in src; BlockCopy throws if
			// src is too short.
			var actualCount = count < 0 ? rowSize - dstOffset : System.Math.Min(count, rowSize - dstOffset);

			Buffer.BlockCopy(src, srcByteIndex
				, dst, dstByteIndex
				, actualCount * itemSize);

			return actualCount;
		}

		/// <summary>
		/// Makes block copies between arrays
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="src">array to copy from</param>
		/// <param name="srcOffset">offset to copy to the destination</param>
		/// <param name="dst">The destination array</param>
		/// <param name="dstOffset"></param>
		/// <param name="count"></param>
		public static void BlockCopy<T>(this T[] src, int srcOffset, T[] dst, int dstOffset, int count)
		{
			// All offsets and counts are in items and are scaled to bytes here, since
			// Buffer.BlockCopy needs primitive arrays and byte offsets.
			var itemSize = Types.MarshalSizeOf(typeof(T));
			Buffer.BlockCopy(src, srcOffset*itemSize
				, dst, dstOffset*itemSize
				, count*itemSize);
		}


		/// <summary>
		/// Makes block copies from an array to a flat table
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="src">array to copy from</param>
		/// <param name="srcOffset">offset to copy to the destination</param>
		/// <param name="dst">The destination array</param>
		/// <param name="dstOffset"></param>
		/// <param name="count"></param>
		public static void BlockCopy<T>(this T[] src, int srcOffset, T[,] dst, int dstOffset, int count)
		{
			var itemSize = Types.MarshalSizeOf(typeof(T));
			Buffer.BlockCopy(src, srcOffset*itemSize
				, dst, dstOffset*itemSize
				, count*itemSize);
		}

		/// <summary>
		/// Makes block copies between flat tables
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="src">table to copy from</param>
		/// <param name="srcOffset">offset to copy to the destination</param>
		/// <param name="dst">The destination table</param>
		/// <param name="dstOffset"></param>
		/// <param name="count"></param>
		public static void BlockCopy<T>(this T[,] src, int srcOffset, T[,] dst, int dstOffset, int count)
		{
			var itemSize = Types.MarshalSizeOf(typeof(T));
			Buffer.BlockCopy(src, srcOffset*itemSize
				, dst, dstOffset*itemSize
				, count*itemSize);
		}
	

		/// <summary>
		/// Makes block copies between arrays
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TDestination"></typeparam>
		/// <param name="src">The source.</param>
		/// <param name="srcOffset">The source offset.</param>
		/// <param name="dst">The destination.</param>
		/// <param name="dstOffset">The destination offset.</param>
		/// <param name="count">The count.</param>
		public static void BlockCopy<TSource, TDestination>(this TSource[,] src, int srcOffset, TDestination[] dst, int dstOffset, int count)
		{
			var srcSize = Types.MarshalSizeOf(typeof(TSource));
			var dstSize = Types.MarshalSizeOf(typeof(TDestination));
			// The source item size must be a whole multiple of the destination item size, so a
			// source item fills a whole number of destination items.
			if(srcSize % dstSize != 0)
			{
				throw new NotSupportedException();
			}
			Buffer.BlockCopy(src, srcOffset * srcSize
				, dst, dstOffset * dstSize
				, count * srcSize);
		}


		/// <summary>
		/// Converts to key value pairs.
		/// </summary>
		/// <typeparam name="TSource">The type of the t source.</typeparam>
		/// <typeparam name="TKey">The type of the t key.</typeparam>
		/// <typeparam name="TValue">The type of the t value.</typeparam>
		/// <param name="items">The source.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <returns>IEnumerable&lt;KeyValuePair&lt;TKey, TValue&gt;&gt;.</returns>
		public static IEnumerable<KeyValuePair<TKey, TValue>> ToKeyValuePairs<TSource, TKey, TValue>(this IEnumerable<TSource> items, Func<TSource, TKey> key, Func<TSource, TValue> value)
		{
			return items.Select(x => new KeyValuePair<TKey, TValue>(key(x), value(x)));
		}

		/// <summary>
		/// Determines whether the specified source is ordered.
		/// </summary>
		/// <typeparam name="T">The type of the t.</typeparam>
		/// <param name="items">The source.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns><c>true</c> if the specified source is ordered; otherwise, <c>false</c>.</returns>
		public static bool IsOrdered<T>(this IEnumerable<T> items, IComparer<T> comparer = null)
		{
			comparer = comparer ?? Comparer<T>.Default;
			// A null or single-item sequence counts as ordered. Only strictly descending
			// neighbouring pairs fail, so equal neighbours are allowed.
			if ( items == null ) return true;
			return
				!items.FencePosts()
					.Select(t => comparer.Compare(t.Left, t.Right))
					.Any(x => x > 0);
		}

		/// <summary>
		/// Converts elements to a tree dictionary.
		/// </summary>
		/// <typeparam name="TElement">The type of the t element.</typeparam>
		/// <typeparam name="TKey">The type of the t key.</typeparam>
		/// <typeparam name="TValue">The type of the t value.</typeparam>
		/// <param name="elements">The elements.</param>
		/// <param name="keySelector">The key selector.</param>
		/// <param name="valueSelector">The value selector.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>C5.TreeDictionary&lt;TKey, TValue&gt;.</returns>
		public static C5.TreeDictionary<TKey, TValue> ToTreeDictionary<TElement, TKey, TValue>(this IEnumerable<TElement> elements, Func<TElement, TKey> keySelector, Func<TElement, TValue> valueSelector, IComparer<TKey> comparer = null)
		{
			comparer = comparer ?? Comparer<TKey>.Default;
			var result = new C5.TreeDictionary<TKey, TValue>(comparer);
			result.AddAll(elements.Select(x => new C5.KeyValuePair<TKey, TValue>(keySelector(x), valueSelector(x))));
			return result;
		}

		/// <summary>
		/// Converts elements to a tree dictionary, assuming they are already in order of size.
		/// </summary>
		/// <typeparam name="TElement">The type of the t element.</typeparam>
		/// <typeparam name="TKey">The type of the t key.</typeparam>
		/// <typeparam name="TValue">The type of the t value.</typeparam>
		/// <param name="elements">The elements.</param>
		/// <param name="keySelector">The key selector.</param>
		/// <param name="valueSelector">The value selector.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>C5.TreeDictionary&lt;TKey, TValue&gt;.</returns>
		/// <exception cref="System.ArgumentException">Source is not sorted.</exception>
		public static C5.TreeDictionary<TKey, TValue> ToTreeDictionaryFromSorted<TElement, TKey, TValue>(this IEnumerable<TElement> elements, Func<TElement, TKey> keySelector, Func<TElement, TValue> valueSelector, IComparer<TKey> comparer = null)
		{
			comparer = comparer ?? Comparer<TKey>.Default;
			var result = new C5.TreeDictionary<TKey, TValue>(comparer);
			// AddSorted relies on the input already being in ascending key order under comparer;
			// the documented exception says unsorted input throws.
			result.AddSorted(elements.Select(x => new C5.KeyValuePair<TKey, TValue>(keySelector(x), valueSelector(x))));
			return result;
		}

		/// <summary>
		/// Distincts elements by key.
		/// </summary>
		/// <typeparam name="TElement">The type of element.</typeparam>
		/// <typeparam name="TKey">The type key.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="keySelector">The key selector.</param>
		/// <param name="keyComparer">The key comparer.</param>
		/// <returns>IEnumerable&lt;TElement&gt;.</returns>
		public static IEnumerable<TElement> Distinct<TElement, TKey>(this IEnumerable<TElement> items, Func<TElement, TKey> keySelector, IEqualityComparer<TKey> keyComparer = null)
		{
			keyComparer = keyComparer ?? EqualityComparer<TKey>.Default;
			// The first item for each key is kept, as Enumerable.Distinct keeps first occurrences.
			return items.Distinct(keyComparer.ProjectFrom(keySelector));
		}
		/// <summary>
		/// Creates a dictionary that contains the order of items in a sequence.
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="keyComparer">The key comparer.</param>
		/// <returns>IDictionary&lt;TKey, System.Int32&gt;.</returns>
		public static IDictionary<TKey,int> OrderDictionary<TKey>(this IEnumerable<TKey> items, IEqualityComparer<TKey> keyComparer=null)
		{
			if ( items == null ) return null;
			keyComparer = keyComparer ?? EqualityComparer<TKey>.Default;
			// Values are positions counted from zero. ToDictionary throws on a repeated item, so
			// the items must be distinct under keyComparer.
			return items.Select((x, i) => new {x, i}).ToDictionary(x => x.x, x => x.i, keyComparer);
		}

		/// <summary>
		/// Assumes all the enumerables are of the same lenth. zips by the incremental order in which they are iterated.
		/// </summary>
		/// <typeparam name="TSource">The type of the t.</typeparam>
		/// <typeparam name="TResult">The type of the t result.</typeparam>
		/// <param name="sources">The sources.</param>
		/// <param name="zipFunc">The zip function.</param>
		/// <returns>The enumeration of results.</returns>
		public static IEnumerable<TResult> Zip<TSource, TResult>(this IEnumerable<IEnumerable<TSource>> sources, Func<IEnumerable<TSource>, TResult> zipFunc)
		{
			// All enumerators are created before any is advanced. The finally block disposes them
			// even when the caller stops early.
			var its = sources.Select(x => x.GetEnumerator()).ToArray();
			try
			{
				// Any stops at the first source that cannot advance, so the sources after it are
				// not advanced in that round. Output ends with the shortest source, at once when
				// there is no source.
				while(its.Length > 0 && !its.Any(x=>!x.MoveNext()))
				{
					yield return
						zipFunc(its.Select(
							x => x.Current));
				}
			}
			finally
			{
				its.ForEach(x => x.Dispose());
			}
		}
		/// <summary>
		///         Generates the specified initial state. Based on Rx.Net implementation.
		/// </summary>
		/// <typeparam name="TState">The type of the t state.</typeparam>
		/// <typeparam name="TResult">The type of the t result.</typeparam>
		/// <param name="initialState">The initial state.</param>
		/// <param name="condition">The condition.</param>
		/// <param name="iterate">The iterate.</param>
		/// <param name="resultSelector">The result selector.</param>
		/// <returns>IEnumerable&lt;TResult&gt;.</returns>
		/// <exception cref="ArgumentNullException">condition</exception>
		public static IEnumerable<TResult> Generate<TState, TResult>(TState initialState, Func<TState, bool> condition, Func<TState, TState> iterate, Func<TState, TResult> resultSelector)
		{
			if ( condition == null )
				throw new ArgumentNullException(nameof(condition));
			if ( iterate == null )
				throw new ArgumentNullException(nameof(iterate));
			if ( resultSelector == null )
				throw new ArgumentNullException(nameof(resultSelector));
			var state = initialState;
			while ( condition(state) )
			{
				// The result is taken before the state is advanced, so initialState produces the
				// first result and only states passing the condition produce one.
				yield return resultSelector(state);
				state = iterate(state);
			}
		}



		/// <summary>
		/// Forward enumerates items with side effects
		/// </summary>
		/// <typeparam name="TSource">The type of the t source.</typeparam>
		/// <param name="source">The source.</param>
		/// <param name="onNext">The on next action.</param>
		/// <returns>IEnumerable&lt;TSource&gt;.</returns>
		public static IEnumerable<TSource> Do<TSource>(this IEnumerable<TSource> source, Action<TSource> onNext)
		{
			foreach ( var item in source )
			{
				onNext(item);
				yield return item;
			}
		}
		/// <summary>
		///         Does the specified on next.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="source">The source.</param>
		/// <param name="onNext">The on next.</param>
		/// <returns>IEnumerator&lt;TSource&gt;.</returns>
		public static IEnumerator<TSource> Do<TSource>(this IEnumerator<TSource> source, Action<TSource> onNext)
		{
			// This advances the caller's enumerator and does not dispose it.
			while (source.MoveNext())
			{
				var item = source.Current;
				onNext(item);
				yield return item;
			}
		}

		/// <summary>
		///         Asserts the specified error function.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <typeparam name="TException">
		///         The type of the exception.
		/// </typeparam>
		/// <param name="source">The source.</param>
		/// <param name="errorFunc">The error function.</param>
		/// <returns>IEnumerable&lt;TSource&gt;.</returns>
		public static IEnumerable<TSource> Assert<TSource, TException>(this IEnumerable<TSource> source, Func<TSource,TException> errorFunc) where TException:Exception
		{
			foreach(var item in source)
			{
				var ex = errorFunc(item);
				// The check runs lazily as each item is pulled. Items before a failing one are
				// already yielded.
				if(ex != null) throw ex;
				yield return item;
			}
		}

		/// <summary>
		///         Asserts the supported.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="source">The source.</param>
		/// <param name="predicate">The predicate.</param>
		/// <returns>IEnumerable&lt;TSource&gt;.</returns>
		public static IEnumerable<TSource> AssertSupported<TSource>(this IEnumerable<TSource> source, Func<TSource,bool> predicate)
		{
			return source.Assert(x =>
			{
				if(!predicate(x)) return new NotSupportedException();
				return null;
			});
		}

		/// <summary>
		///         Controls the behavior of Observer instances by forcing individual methods to be called.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TObserve"></typeparam>
		/// <param name="items">The source.</param>
		/// <param name="observer">The Observer object.</param>
		/// <returns>The source sequence</returns>
		/// <remarks>
		///         Recognized problems with respect to Observable - though this could be for any reason such as thread pool saturation etc.
		///         - Items may be fewer than event stream would return, however the OnComplete or OnError event should be emitted before the Observable terminates.
		///         - In a multithreaded environment where the Observable is subject to mutation, By that time, items may be fewer or more than the event stream would return.
		/// </remarks>
		public static IEnumerable<T> ControlObserver<T, TObserve>(this IEnumerable<T> items, IObserver<TObserve> observer)
		{
			IEnumerator<T> it;
			try
			{
				// Errors are reported to the observer before being rethrown, so both the consumer
				// and the observer see them.
				it = items.GetEnumerator();
			}
			catch(Exception ex)
			{
				if(observer!=null) observer.OnError(ex);
				throw;
			}
			using(it)
			{
				bool haveNext;
				do
				{
					T current;
					try
					{
						haveNext = it.MoveNext();
						// Current is read inside the try so an exception from it is also reported.
						// The yield is outside the try, because C# does not allow yield return
						// inside a try that has a catch.
						current = haveNext ? it.Current : default;
					}
					catch(Exception ex)
					{
						if(observer!=null) observer.OnError(ex);
						throw;
					}
					if(haveNext) yield return current;
				} while(haveNext);
			}
			// OnCompleted runs only when the source is fully enumerated. If the consumer stops
			// early, the observer gets neither completion nor an error.
			if(observer!=null) observer.OnCompleted();
		}

		/// <summary>
		///         To the interval heap.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>C5.IntervalHeap&lt;TSource&gt;.</returns>
		public static C5.IntervalHeap<TSource> ToIntervalHeap<TSource>(this IEnumerable<TSource> items, IComparer<TSource> comparer = null)
		{
			if ( items == null ) return null;
			comparer = comparer ?? Comparer<TSource>.Default;
			var heap = new C5.IntervalHeap<TSource>(comparer);
			heap.AddAll(items);
			return heap;
		}

		/// <summary>
		///         Defaults the item.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="a">a.</param>
		/// <returns>TSource.</returns>
		// ReSharper disable once UnusedParameter.Global
		public static TSource DefaultItem<TSource>(this IEnumerable<TSource> a)
		{
			return default(TSource);
		}

		/// <summary>
		///         To the sorted set.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="sources">The sources.</param>
		/// <param name="comparer">The comparer.</param>
		/// <returns>SortedSet&lt;TSource&gt;.</returns>
		public static SortedSet<TSource> ToSortedSet<TSource>(this IEnumerable<TSource> sources, IComparer<TSource> comparer=null)
		{
			if ( sources == null ) return null;
			comparer = comparer ?? Comparer<TSource>.Default;
			return new SortedSet<TSource>(sources, comparer);
		}
		private class TopItemComparer<T,TProject> : IComparer<TopItem<T,TProject>>
		{
			private readonly IComparer<TProject> _projectComparer;

			public TopItemComparer(IComparer<TProject> projectComparer)
			{
				_projectComparer = projectComparer;
			}

			/// <summary>
			/// A thin adapter that orders heap entries by their projected priority only.
			/// </summary>
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public int Compare(TopItem<T,TProject> x, TopItem<T,TProject> y)
			{
				return _projectComparer.Compare(x.Priority, y.Priority);
			}
		}

		private struct TopItem<T,TProject>
		{
			public T Value;
			public TProject Priority;
		}

		private static long _debugListsApplied;

		/// <summary>
		///         Lists and avoids BS singleton resolution from other's called ToList
		/// </summary>
		/// <typeparam name="TSource">The type of the c.</typeparam>
		/// <param name="sources">The sources.</param>
		/// <returns>The list</returns>
		public static IList<TSource> DebugToList<TSource>(this IEnumerable<TSource> sources)
		{
			// Interlocked keeps the counter right under concurrent calls. The message prints on
			// the 1st, 10001st and later every 10000th call.
			var applied = Interlocked.Increment(ref _debugListsApplied);
			if ( applied % 10000 == 1 ) Console.WriteLine("Debug evaluation of lists used (sofar: {0})", applied);
			return sources.ToList();
		}
		/// <summary>
		///         Groups a sequence of consecutive items that are equal.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="source">The source.</param>
		/// <param name="predicate">The predicate.</param>
		/// <param name="nextGroup">The next container requested when a gap is detected.</param>
		/// <returns>IEnumerable&lt;ICollection&lt;TSource&gt;&gt;.</returns>
		public static IEnumerable<ICollection<TSource>> GroupConsecutive<TSource>(this IEnumerable<TSource> source, Func<TSource, TSource,bool> predicate=null, Func<ICollection<TSource>> nextGroup=null)
		{
			if ( predicate == null ) predicate = (prev, nxt) => EqualityComparer<TSource>.Default.Equals(prev, nxt);
			if ( nextGroup == null ) nextGroup = () => new List<TSource>();
			ICollection<TSource> result;
			using (var it = source.GetEnumerator())
			{
				// An empty source yields no groups at all.
				if ( !it.MoveNext() ) yield break;
				var prev = it.Current;
				result = nextGroup();
				result.Add(prev);
				while(it.MoveNext())
				{
					var next = it.Current;
					// The predicate compares each item with the one just before it, not with the
					// first item of the group, so a group may drift away from where it started.
					if ( !predicate(prev, next) )
					{
						yield return result;
						// A new container is requested for each group, so groups already yielded
						// are not changed later.
						result = nextGroup();
					}
					prev = next;
					result.Add(next);
				}
			}
			// A non-empty source always leaves at least one item in the last group.
			if(result.Any())
			{
				yield return result;
			}
		}

		/// <summary>
		///         Enumerates the iterator as a list.
		/// </summary>
		/// <typeparam name="T">item type</typeparam>
		/// <param name="it">The iterator</param>
		/// <returns>null if the iterator is null</returns>
		public static List<T> ToList<T>(this IEnumerator<T> it)
		{
			if ( it == null ) return null;
			var result = new List<T>();
			while ( it.MoveNext() ) result.Add(it.Current);
			return result;
		}

		public static IEnumerable<T> InfiniteRepeat<T>(this IEnumerable<T> source)
		{
			while(true)
			{
				// The source is enumerated again on each pass. An empty source makes this loop
				// spin forever without yielding.
				foreach(var item in source)
				{
					yield return item;
				}
			}
		}

		public static IEnumerator<T> Range<T>(this IEnumerator<T> source, int count, int skip=0)
		{
			// A short source ends the skip early, so nothing is yielded after it.
			for(int i=0; i<skip && source.MoveNext(); i++) { }
			int k = 0;
			// The k++ check runs before MoveNext, so no more than count items are read after the
			// skip.
			while(k++<count && source.MoveNext())
			{
				yield return source.Current;
			}
		}

		/// <summary>
		///         Enumerates the ordered source as many times as required to fill quota of limit, no output item is enumerated more than limit
		/// </summary>
		/// <typeparam name="T">Item result type</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="limit">The limit.</param>
		/// <returns>Enumerated items</returns>
		public static IEnumerable<T> TakeCyclic<T>(this IEnumerable<T> items, long limit)
		{
			long i = 0;
			while(i < limit)
			{
				bool any = false;
				foreach(var item in items)
				{
					any = true;
					yield return item;
					if(++i >= limit) yield break;
				}
				// Stops when a pass yields nothing, which prevents an endless loop on an empty
				// source.
				if(!any) yield break;
			}
		}

		/// <summary>
		/// Builds an array of specific dense values from sparse set.
		/// </summary>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="source">The source.</param>
		/// <param name="offset">The offset that was computed when converting from sparse to dense.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="valueComparer">The value comparer.</param>
		/// <returns></returns>
		public static TValue[] ToFullArray<TValue>(this IEnumerable<KeyValuePair<int, TValue>> source
			, out int offset
			, TValue defaultValue = default(TValue)
			, IEqualityComparer<TValue> valueComparer = null)
		{
			return ToFullArray(source, kip => kip.Key, kip => kip.Value, out offset, defaultValue, valueComparer);
		}

		public static TValue[] ToFullArray<TSource, TValue>(this IEnumerable<TSource> source
			, Func<TSource, int> keySelector
			, Func<TSource, TValue> valueSelector
			, out int offset
			, TValue defaultValue = default(TValue)
			, IEqualityComparer<TValue> valueComparer = null)
		{
			valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
			// Entries equal to defaultValue are dropped, so the array covers only the key range of
			// non-default values. Sorting by key puts the lowest key first.
			var pairs = source.Select(x => new KeyValuePair<int, TValue>(keySelector(x), valueSelector(x)))
				.Where(x => !valueComparer.Equals(defaultValue, x.Value))
				.OrderBy(x => x.Key).ToList();
			if ( !pairs.Any() )
			{
				// There is no offset on an empty table
				offset = 0;
				return new TValue[0];
			}
			// The returned array starts at offset, so a key k is found at index k - offset.
			offset = pairs[0].Key;
			var len = pairs[pairs.Count - 1].Key - offset + 1;
			// When the count equals the span, the keys are already consecutive and no filling is
			// needed. A repeated key also raises the count, so this shortcut assumes unique keys.
			if ( pairs.Count == len )
			{
				return pairs.Select(x => x.Value).ToArray();
			}

			var fulltable = new TValue[len];
			fulltable.Fill(defaultValue);
			foreach ( var item in pairs )
			{
				// With repeated keys the later value, in sort order, overwrites the earlier one.
				fulltable[item.Key - offset] = item.Value;
			}
			return fulltable;
		}

		public static long CountLocked<T>(this IEnumerable<T> source)
		{
			// Locks on the sequence object itself, so this only excludes other code that also
			// locks on that same object.
			lock (source)
			{
				return source.Count();
			}
		}

		/// <summary>
		/// Trys the median.
		/// </summary>
		/// <typeparam name="TSource">The type of the t.</typeparam>
		/// <param name="items">The items.</param>
		/// <param name="median">The output.</param>
		/// <param name="comparer">The end.</param>
		/// <returns><c>true</c> if a median was found, <c>false</c> otherwise.</returns>
		public static bool TryMedian<TSource>(this IEnumerable<TSource> items, out TSource median, IComparer<TSource> comparer=null)
		{
			return TryMedian(items, out median, x => x, comparer);
		}
		public static bool TryMedian<TSource,TKey>(this IEnumerable<TSource> items, out TSource median, Func<TSource, TKey> keySelector, IComparer<TKey> comparer = null) 
		{
			// Sorting is stable, and a null comparer uses the default key comparer.
			var list = (comparer==null ? items.OrderBy(keySelector) : items.OrderBy(keySelector,comparer)).ToList();
			if ( list.Count == 0 )
			{
				median = default(TSource);
				return false;
			}
			// For an even count the upper of the two middle items is returned. Example: 4 items
			// give index 2. Items are never averaged.
			median =  list[list.Count/2];
			return true;
		}

		public static TSource Median<TSource>(this IEnumerable<TSource> items, IComparer<TSource> comparer=null, Func<TSource> defaultTo=null)
		{
			return items.Median(x => x, comparer, defaultTo);
		}

		public static TSource Median<TSource,TKey>(this IEnumerable<TSource> items, Func<TSource,TKey> keySelector, IComparer<TKey> comparer=null, Func<TSource> defaultTo=null)
		{
			TSource median;
			if ( items.TryMedian(out median, keySelector, comparer) ) return median;
			if(defaultTo != null) return defaultTo();
			// With no defaultTo, an empty input returns default(TSource), which cannot be told
			// apart from a real median with that value.
			return default(TSource);
		}
	}
}
