/*
 * Defers a String.Join until the text is needed. LazyJoin wraps the separator and items in a
 * struct whose ToString does the join. Formatting code that never calls ToString on the returned
 * object therefore never enumerates the items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RalteRo.Util.Text;

namespace RalteRo.Util.Text
{
    struct JoinToString<T>
    {
        public readonly IEnumerable<T> Items;
        public readonly string Separator;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public JoinToString(string separator, IEnumerable<T> items)
        {
            if(separator == null) throw new ArgumentNullException(nameof(separator));
            if(items == null) throw new ArgumentNullException(nameof(items));
            Separator = separator;
            Items = items;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString() => String.Join(Separator, Items);
    }
}

namespace RalteRo.Util.Text
{
    public static class JoinToStringExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static object LazyJoin<T>(this string separator, IEnumerable<T> items)
        {
            if(separator == null) throw new ArgumentNullException(nameof(separator));
            // Null items give null here, whereas the constructor would throw.
            if(items == null)
                return null;
            // The struct is boxed because the return type is object.
            return new JoinToString<T>(separator, items);
        }
    }
}
