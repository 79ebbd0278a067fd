/*
 * Presents a window of a list without copying it. View returns null for a null list, the list
 * itself when the range covers all of it, or else a ListView that maps indexes by adding an
 * offset. The window supports reading, writing by index, enumeration and copying; every other
 * change throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.CardReader.Crt388
{
    internal class ListView<T> : IList<T>
    {
        public readonly IList<T> Parent;
        public readonly int Offset;
        public readonly int Count;

        /// <summary>
        /// Enumeration goes through Skip and Take over the parent, so it reflects the parent's
        /// current contents.
        /// </summary>
        public IEnumerable<T> ParentView()
        {
            return Parent.Skip(Offset).Take(Count);
        }

        int ICollection<T>.Count => Count;

        public bool IsReadOnly => Parent.IsReadOnly;

        private int parentIndex(int index)
        {
            // Bounds come from the window's Count, not the parent; example: offset 2, count 3 maps
            // index 0 to parent[2] and rejects index 3.
            if (index < 0 || index >= Count)
            {
                throw new IndexOutOfRangeException();
            }

            return index + Offset;
        }

        public T this[int index]
        {
            get { return Parent[parentIndex(index)]; }
            // Setting an item writes into the parent list.
            set { Parent[parentIndex(index)] = value; }
        }

        public int IndexOf(T item)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies at most Count items, fewer if the parent has shrunk, starting at arrayIndex;
            // the array must have room.
            int i = 0;
            foreach (T t in ParentView())
            {
                array[arrayIndex + i++] = t;
            }
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ParentView().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ListView(IList<T> parent, int offset, int count)
        {
            Parent = parent;
            Offset = offset;
            Count = count;
        }
    }

    internal static class ListView
    {
        public static IList<T> View<T>(this IList<T> parent, int offset = 0, int count = -1)
        {
            if (parent == null)
            {
                return null;
            }
            // A count of -1 means everything from offset to the end; e.g. 10 items with offset 4
            // give count 6.
            if (count == -1)
            {
                count = parent.Count - offset;
            }
            if (offset == 0 && count == parent.Count)
            {
                return parent;
            }
            return new ListView<T>(parent, offset, count);
        }
    }
}
