using System.Collections.Generic;

namespace RalteRo.Util.Linq;

/// <summary>
/// Generic enumerator to iterator converter.
/// </summary>
/// <typeparam name="T">Type of the data.</typeparam>
public class EnumeratorIterator<T> : IIterator<T>
{
    private readonly IEnumerator<T> _state;

    /// <summary>
    /// Create new iterator from enumerator.
    /// </summary>
    public EnumeratorIterator(IEnumerator<T> state)
    {
        _state = state;
        // The enumerator is advanced once here, so HasNext is known before Next is called and an
        // empty source starts with HasNext false.
        HasNext = state.MoveNext();
    }

    public bool HasNext { get; protected set; }

    /// <summary>
    /// Return the current item and advance.
    /// </summary>
    public T Next()
    {
        // Current is read before advancing, because after MoveNext it already refers to the
        // following item.
        var current = _state.Current;
        HasNext = _state.MoveNext();
        return current;
    }
}
