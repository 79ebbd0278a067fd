using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Linq;

/// <summary>
/// Represents an enumerator that allows peeking at a given position while lazily enumerating and that caches results.  It is intended for one-time
/// use per instance.
/// </summary>
/// <typeparam name="T">The element type of the input and output collections</typeparam>
public class PeekAnyEnumerable<T> : IPeekAnyIndicator<T>
{
    private IEnumerable<T> _parent;

    /// <summary>The first enumerator from the parent </summary>
    protected IEnumerator<T> Next;

    /// <summary>when <b>true</b> (along with a non-<b>null</b> Next) this indicates that Next is positioned on the first item of the parent</summary>
    protected bool NextHasItems;

    /// <summary>Construct a new PeekAnyEnumerable on top of some other enumerable.</summary>
    /// <param name="parent">The enumerable upon which we create a new enumerable with the addition of the Any() method</param>
    public PeekAnyEnumerable(IEnumerable<T> parent) => _parent = parent;

    /// <summary>Get the enumerator (if only Any has been called before then we simply hand back that enumerator we've stashed away).</summary>
    /// <returns>an enumerator over the items of this enumerable completed by this class</returns>
    public IEnumerator<T> GetEnumerator()
    {
        lock (this) // we're probably good without this in one-threaded
        {
            // Only an enumerator created by Any is reused; without a prior Any call every caller
            // gets a fresh enumerator from the parent.
            if (Next == null)
                return _parent.GetEnumerator(); // Client then starts enumerating with a new enumerator from the beginning
            // hand back our saved stash (or nothing if the parent was empty) and forget it
            var stashed = NextHasItems ? FirstAlreadyTaken(Next) : Enumerable.Empty<T>().GetEnumerator();
            // Clearing the stash makes a second GetEnumerator start over from the parent instead
            // of sharing the half-used enumerator.
            Next = null;
            return stashed;
        }

        // We've "taken" the first item so to speak but we don't want to lose it so there's this little helper
        static IEnumerator<T> FirstAlreadyTaken(IEnumerator<T> items)
        {
            try
            {
                // A do-while is needed because Current already holds the first item taken by Any;
                // a while loop would call MoveNext first and drop it.
                do { yield return items.Current; } while (items.MoveNext());
                // repeated as long as items has items
                // when MoveNext() fails (eventually) we exit the do-while loop and enter the finally block where we call
                // items.Dispose()
            }
            finally { items.Dispose(); }
        }
    }


    /// <summary>Will this IEnumerable have items if enumerated?</summary>
    /// <returns>true if this enumerable has items</returns>
    public bool Any()
    {
        // The first call fixes the answer and keeps the enumerator; later calls return the cached
        // result without touching the parent again.
        lock (this) // again we're probably good without this lock on single-threaded environment
            return Next != null ? NextHasItems : (NextHasItems = (Next = _parent.GetEnumerator()).MoveNext());
            // so we either self-tested before and stashed away the answer or
            // we take the first enumerator and test it for empty
            // either way the result is the definitive answer to the question 'does this instance have any items.'
    }

    /// <summary>Get this enumerator </summary>
    /// <returns>an enumerator over the items of this enumerable</returns>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>Standard Dispose method pattern</summary>
    /// <param name="disposing"><b>true</b> when called from Dispose, <b>false</b> when called from the finalizer</param>
    protected virtual void Dispose(bool disposing)
    {
        // Only the parent reference is dropped, since the parent is not owned here and is never
        // disposed.
        _parent = null; // this enumerator doesn't own the enumeration it was built on it doesn't dispose of that
        // An enumerator stashed by Any and never handed out is released here; once GetEnumerator
        // has handed it over, Next is null and the consumer owns it.
        Next?.Dispose(); // if the first enumerator was the result of Any here it is disposed
        Next = null;
    }

    /// <summary>Releases the enumerator stashed away by Any.</summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
        Dispose(true);
    }

    /// <summary>Releases the stashed enumerator when the instance was not disposed.</summary>
    ~PeekAnyEnumerable() => Dispose(false);
}
