using System.Collections.Generic;

namespace RalteRo.Util.Linq;

/// <summary>Coerce an enumeration into a semantic which responds to nontrivial enquiries of Any</summary>
public static class PeekAnyExtensions
{
    /// <summary> Wrap up an enumerable in a class that will track enumeration progress to enable us to cache the
    /// results of Any which we desire to leverage because Any would repeatedly reinspect the container without
    /// peeking ahead and because C#'s Enumerator is hostile to a request to enquire after every single Any request.
    /// In other words its missing a 'Peek' method or at least an 'Any' method.  Naturally it's not the point to
    /// open a new inspection of the underlying container not knowing the extent of different potential client
    /// enumerations. </summary>
    /// <typeparam name="T">the type parameter of the input enumerable</typeparam>
    /// <param name="items">The input enumerable</param>
    /// <returns>an enumerable that's a stand-in for the input enumerable</returns>
    public static IPeekAnyIndicator<T> PeekAny<T>(this IEnumerable<T> items) =>
        items == null ? default :
            new PeekAnyEnumerable<T>(items);
}
