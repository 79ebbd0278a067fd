using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace RalteRo.Util.Linq;

/// <summary>provides the notion of a 'fence' that is conceptually wedges in between two positions and will work when the collection parameter is IEnumerable or IObservable</summary>
public static class FencePostsExtensions
{
    /// <summary>model the concept of a fence as a struct that will host two values one on the left and the other on the right</summary>
    /// <typeparam name="T">the applicable data type</typeparam>
    public struct FenceSpace<T>
    {
        /// <summary>positioned before the wedge fits in between this and the next element in the collection</summary>
        public T Left;
        /// <summary>positioned after the wedge fits in between this and the next element in the collection</summary>
        public T Right;
    }

    /// <summary>provides a notion of a fence when the collection is IEnumerable</summary>
    /// <typeparam name="T">the applicable data type</typeparam>
    /// <param name="items">the collection of IEnumerable type to which the fence semantics will applies</param>
    /// <returns>an opearator to travel the fence</returns>
    public static IEnumerable<FenceSpace<T>> FencePosts<T>(this IEnumerable<T> items)
    {
        // The first item only becomes a Left value, so n items yield n-1 pairs and zero or one
        // items yield none.
        var first = true;
        var left = default(T);
        foreach (var item in items)
        {
            if (first) first = false;
            else
                yield return new FenceSpace<T>
                {
                    Left = left,
                    Right = item
                };

            left = item;
        }
    }

    /// <summary>extends the notion of a fence that is IObservabe instead of IEnumerable</summary>
    /// <typeparam name="T">the applicable data type</typeparam>
    /// <param name="items">the observable that we want to treat with fence semantics</param>
    /// <returns>an observable that imposes the fence interpretation when handing us elements</returns>
    public static IObservable<FenceSpace<T>> FencePosts<T>(this IObservable<T> items) =>
        items.Scan(new FenceSpace<T>(), (acc, item) => new FenceSpace<T>
        {
            Left = acc.Right,
            Right = item
        }).Skip(1);

}
