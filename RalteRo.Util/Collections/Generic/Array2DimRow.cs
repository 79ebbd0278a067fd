/*
 * Presents one row of a two-dimensional array as a fixed-size IList without copying it. The
 * indexer and the enumerator read and write Parent[Row, i] directly, so changes show through in
 * both directions. Add, Clear, Insert, Remove and RemoveAt throw NotSupportedException, because
 * the row length is tied to the array's second dimension. Contains and IndexOf compare through
 * Comparer, and the extension methods create views for one row or for all rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RalteRo.Util.Linq;

namespace RalteRo.Util.Collections.Generic
{
    public class Array2DimRow<T> : IList<T>
    {
        /// <summary>
        /// The public fields are read on every access, so changing Parent or Row later redirects
        /// the view, while ColumnCount stays as the constructor measured it.
        /// </summary>
        public T[,] Parent;
        public int Row;
        public int ColumnCount;
        public IEqualityComparer<T> Comparer;
        public bool IsReadOnly;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Array2DimRow(T[,] parent, int row, IEqualityComparer<T> comparer = null)
        {
            // Dimension 0 is the row count; a null parent fails here with NullReferenceException
            // before any range check.
            var rowLength = parent.GetLength(0);

            // Accepts only rows 0 to rowLength - 1: for a 3-row array, row 3 or -1 throws.
            if (row >= rowLength | row < 0)
                throw new InvalidOperationException(String.Format("Invalid row: {0}", row));

            if (comparer == null)
                comparer = EqualityComparer<T>.Default;

            Parent = parent;
            Row = row;
            ColumnCount = parent.GetLength(1);
            Comparer = comparer;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IEnumerator<T> GetEnumerator()
        {
            // Reads the array lazily, so each MoveNext sees the value in the array at that moment.
            for (int i = 0; i < ColumnCount; i++)
                yield return Parent[Row, i];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(T item)
        {
            // A linear scan through this class's own enumerator that stops at the first element
            // Comparer reports equal.
            return this.Any(x => Comparer.Equals(x, item));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Row * ColumnCount is where the row starts in the array's row-major layout: in a 3x4
            // array, row 2 starts at element 8.
            RalteRo.Util.Linq.Utility.BlockCopy(Parent, Row * ColumnCount, array, arrayIndex, Count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ColumnCount; }
        }

        bool ICollection<T>.IsReadOnly
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return IsReadOnly; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int IndexOf(T item)
        {
            return this.FirstIndex(x => Comparer.Equals(x, item));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public T this[int index]
        {
            // The array access checks the column bounds itself and throws IndexOutOfRangeException
            // for index < 0 or index >= ColumnCount.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Parent[Row, index]; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { Parent[Row, index] = value; }
        }
    }

    public static class Array2DimRowExtensions
    {
        public static Array2DimRow<T> Row<T>(this T[,] array, int row, IEqualityComparer<T> comparer = null)
        {
            if (array == null)
                return null;

            return new Array2DimRow<T>(array, row, comparer);
        }

        public static IList<Array2DimRow<T>> Rows<T>(this T[,] array, IEqualityComparer<T> comparer = null)
        {
            if (array == null)
                return null;

            // Builds the views eagerly into a list: a 3x4 array gives three views, each with Count
            // 4, all sharing the given comparer.
            return Enumerable.Range(0, array.GetLength(0)).Select(i => array.Row(i, comparer)).ToList();
        }
    }
}
