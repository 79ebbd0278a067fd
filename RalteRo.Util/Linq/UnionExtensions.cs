using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Collections.Generic;

namespace RalteRo.Util.Linq;

/// <summary>extract the union of Lookup collections</summary>
public static class UnionExtensions
{
    /// <summary>Returns a lazily evaluated Lookup that is the union of an arbitrarily long collection of Lookups.</summary>
    /// <typeparam name="TKey">the key by which values lookup will search</typeparam>
    /// <typeparam name="TElement">the return type of the Lookup's member function</typeparam>
    /// <param name="lookups">a collection of Lookups</param>
    /// <param name="keyComparer">optional key comparer parameter that defaults to EqualityComparer&lt;TKey>.Default</param>
    /// <returns>a Lookup that is lazily evaluated</returns>
    public static ILookup<TKey, TElement> UnionAll<TKey, TElement>(this IEnumerable<ILookup<TKey, TElement>> lookups, IEqualityComparer<TKey> keyComparer = null) =>
        new UnionLookup<TKey, TElement>(lookups, keyComparer ?? EqualityComparer<TKey>.Default);

    /// <summary>For two Lookups with positionally matching key types and element types but not necessarily the same keys but the same elements together, the union of these two lookups is returned.</summary>
    /// <typeparam name="TKey">the key by which values lookup will search</typeparam>
    /// <typeparam name="TElement">the return type of the Lookup's member function</typeparam>
    /// <param name="lookup1">the left value of the union</param>
    /// <param name="lookup2">the right side of the union</param>
    /// <param name="keyComparer">optional key comparer parameter that defaults to EqualityComparer&lt;TKey>.Default</param>
    /// <returns>a Lookup that is lazily evaluated</returns>
    public static ILookup<TKey, TElement> Union<TKey, TElement>(this ILookup<TKey, TElement> lookup1, ILookup<TKey, TElement> lookup2, IEqualityComparer<TKey> keyComparer = null) =>
        UnionAll(new[] { lookup1, lookup2 }, keyComparer);
}
