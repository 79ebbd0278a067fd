/*
 * Wraps an existing enumerator so that it can be used where an IEnumerable is expected, handing it
 * out only once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace RalteRo.Util.Collections.Generic
{
    public class SingleEnumerable<T> : IEnumerable<T>
    {
        IEnumerator<T> _parent;
        public SingleEnumerable(IEnumerator<T> parent)
        {
            _parent = parent;
        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Interlocked.Exchange gives the stored enumerator to the first caller alone, even
            // across threads; every later call gets null.
            return Interlocked.Exchange(ref _parent, null);
        }

        #endregion IEnumerable<T> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members
    }

    public static class SingleEnumerableExtensions
    {
        public static SingleEnumerable<T> SingleEnumerable<T>(this IEnumerator<T> items)
        {
            return new SingleEnumerable<T>(items);
        }
    }
}
