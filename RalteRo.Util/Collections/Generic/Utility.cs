/*
 * IndexOf with a missing item mapped to int.MaxValue, so absent items rank after every found one.
 */
using System.Collections.Generic;

namespace RalteRo.Util.Collections.Generic
{
    public static class Utility
    {
        public static int IndexOfOrMax<T>(this IList<T> list, T item)
        {
            var res = list.IndexOf(item);

            return res >= 0 ? res : int.MaxValue;
        }
    }
}
