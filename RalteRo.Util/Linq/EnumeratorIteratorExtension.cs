using System.Collections.Generic;

namespace RalteRo.Util.Linq;

/// <summary>
/// Convert IEnumerator to IIterator.
/// </summary>
public static class EnumeratorIteratorExtension
{
    /// <summary>
    /// Convert IEnumerator to IIterator<typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">Type of the data.</typeparam>
    /// <param name="it">Enumerator to use/inspect.</param>
    /// <returns>Iterator</returns>
    public static IIterator<T> AsIterator<T>(this IEnumerator<T> it) => new EnumeratorIterator<T>(it);

    /// <summary>
    /// Convert IEnumerable to IIterator<typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">Type of the data.</typeparam>
    /// <param name="it">Enumerable to enumerate.</param>
    /// <returns>Iterator</returns>
    public static IIterator<T> AsIterator<T>(this IEnumerable<T> it)
    {
        // The enumerator is never disposed here; the iterator holds the only reference to it and
        // exposes no Dispose.
        var enumerator = it.GetEnumerator();
        return enumerator.AsIterator();
    }
}
