/*
 * A read-write strided view over a parent list, where view position i maps to parent index Offset
 * + i * Step, so reads and writes go straight to the parent. AbstractListRange does the mapping,
 * counting and enumeration, and ListRange stores the parent and bounds. The ListRanges extensions
 * build views, and return the list itself when no view is needed.
 */
namespace RalteRo.Util.Collections.Generic {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Linq;

    public abstract class AbstractListRange<T> : IListRange<T> {
        public abstract IList<T> Parent { get; }

        public abstract int Offset { get; protected set; }
        /// <summary>
        /// A negative CountLimit means no limit, so the view runs to the parent's end.
        /// </summary>
        public abstract int CountLimit { get; protected set; }
        public abstract int Step { get; protected set; }

        public virtual IEqualityComparer<T> Comparer => EqualityComparer<T>.Default;

        /// <summary>
        /// Scans the view in order with Comparer. It returns the first match's position within the
        /// view, not within the parent, or -1.
        /// </summary>
        public int IndexOf(T item) {
            var match = Enumerable.Select(this, (x, i) => new { x, i })
                .FirstOrDefault(pair => Comparer.Equals(pair.x, item));

            return match == null ? -1 : match.i;
        }

        public void Insert(int index, T item) {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the CountLimit bound is checked here, and an index past the parent's end is left to
        /// the parent's indexer. With Offset 2 and Step 3, index 1 maps to 5.
        /// </summary>
        protected int ParentOffset(int index) {
            if (index < 0 || (CountLimit >= 0 && index >= CountLimit))
                throw new ArgumentOutOfRangeException(nameof(index));

            return Offset + index * Step;
        }

        public T this[int index] {
            get => Parent[ParentOffset(index)];
            set => Parent[ParentOffset(index)] = value;
        }

        public void Add(T item) {
            throw new NotImplementedException();
        }

        public void Clear() {
            throw new NotImplementedException();
        }

        public bool Contains(T item) {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex) {
            Parent.CopyTo(array, arrayIndex, Offset, Count, Step);
        }

        public bool IsReadOnly => Parent.IsReadOnly;

        public bool Remove(T item) {
            throw new NotImplementedException();
        }

        public IEnumerator<T> GetEnumerator() {
            return Parent.Enumerate(Offset, Count, Step).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Counts the parent slots from Offset onward, divided by Step and rounded up, then capped
        /// by CountLimit if one is set. With parent Count 10, Offset 2 and Step 3, this gives (10 -
        /// 2 + 2) / 3 = 3, covering parent indexes 2, 5 and 8.
        /// </summary>
        public int Count {
            get {
                var r = (Parent.Count - Offset + Step - 1) / Step;

                if (CountLimit < 0)
                    return r;
                else
                    return Math.Min(r, CountLimit);
            }
        }
    }

    public sealed class ListRange<T> : AbstractListRange<T> {

        readonly IList<T> _parent;

        /// <summary>
        /// Only parent is checked, and offset, countLimit and step are stored as given.
        /// </summary>
        public ListRange(IList<T> parent, int offset, int countLimit = -1, int step = 1) {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            _parent = parent;
            Offset = offset;
            CountLimit = countLimit;
            Step = step;
        }

        public override IList<T> Parent => _parent;

        public sealed override int Offset { get; protected set; }
        public sealed override int CountLimit { get; protected set; }
        public sealed override int Step { get; protected set; }
    }

    public static class ListRanges {

        public static IList<T> Step<T>(this IList<T> list, int step) {
            if (step <= 0)
                throw new ArgumentException("Cannot step <= 0");

            // A step of 1 covers every element, so the list itself is returned without a wrapper.
            if (step == 1)
                return list;

            return new ListRange<T>(list, 0, -1, step);
        }

        /// <summary>
        /// A null list yields null instead of an exception.
        /// </summary>
        public static IList<T> Range<T>(this IList<T> list, int offset = 0, int count = -1, int step = 1) {
            if (list == null)
                return null;

            // A view that starts at 0 and reaches the end needs no offset or limit. With 10 items
            // and step 3, a count of -1 or of 4 or more takes this path.
            if (offset == 0 && (count < 0 || count >= (list.Count + step - 1) / step))
                return list.Step(step);

            return new ListRange<T>(list, offset, count, step);
        }

        /// <summary>
        /// For example, fromIndex 2, toIndex 9 and step 3 give (7 + 2) / 3 = 3 elements, at 2, 5
        /// and 8.
        /// </summary>
        public static IList<T> IndexRange<T>(this IList<T> list, int fromIndex, int toIndex, int step = 1) {
            // The count is the span divided by step, rounded up, and toIndex is excluded.
            return list.Range(fromIndex, (toIndex - fromIndex + step - 1) / step, step);
        }
    }


}
