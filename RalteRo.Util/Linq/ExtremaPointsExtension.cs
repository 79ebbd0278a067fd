using System;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Linq;

/// <summary>applies the extrema points algorithm to a range of values</summary>
public static class ExtremaPointsExtension
{
    /// <summary>Applies a function to every pair of adjacent elements.</summary>
    /// <typeparam name="TElement">the element type of the input</typeparam>
    /// <typeparam name="TResult">the result type of the function</typeparam>
    /// <param name="items">the input elements</param>
    /// <param name="f">the function called with the left and the right element of each pair</param>
    /// <returns>the results of the function, one fewer than there are elements</returns>
    public static IEnumerable<TResult> ApplyFence<TElement, TResult>(this IEnumerable<TElement> items, Func<TElement, TElement, TResult> f)
    {
        using var it = items.GetEnumerator();
        if (!it.MoveNext()) yield break;
        var left = it.Current;
        while (it.MoveNext())
        {
            var right = it.Current;
            yield return f(left, right);
            left = right;
        }
    }

    /// <summary>Reduces a series of measured values to its turning points: the first value, every value at which the direction of
    /// change reverses, and the last value. NaN values and repeats of the same value are skipped.</summary>
    /// <param name="values">The measured values to analyze</param>
    /// <returns>an enumerator over measured values with all non-extrema points removed</returns>
    public static IEnumerable<double> ExtremaPoints(this IEnumerable<double> values)
    {
        // Make sure we don't go into the weeds if we have an empty enumeration double is a value type so it can't be null
        using var it = values.Where(x => !double.IsNaN(x)).GetEnumerator();
        // Empty input, or input that is all NaN, yields nothing at all.
        if (!it.MoveNext()) yield break;
        var lastValue = it.Current;
        var priorDiffSign = 0;
        // remove values that are similar to the previous sample and remember the first value that is not quite like its predecessor
        while (it.MoveNext())
        {
            var cur = it.Current;
            var diff = cur- lastValue;
            var diffsgn = System.Math.Sign(diff);
            // Repeated values give a zero sign and are skipped, so a plateau is neither emitted
            // nor breaks a trend: 1, 2, 2, 3 counts as one rising run.
            if (diffsgn != 0)
            {
                // A sign change marks the previous value as a turning point, and the first nonzero
                // step also emits the first value. For 1, 3, 2, 4 this yields 1, 3, 2 here and
                // then 4 at the end.
                if (diffsgn != priorDiffSign)
                    yield return lastValue;
                priorDiffSign = diffsgn;
                lastValue = cur;
            }
        }

        // If the last value we tested was not equal to the one before (and the one before something like the one before
        // that) then we left the following value on the table (at the other end)
        yield return lastValue;
    }

    /// <summary>Reduces a series of measured values to its turning points: the first value, every value at which the direction of
    /// change reverses, and the last value. NaN values and repeats of the same value are skipped.</summary>
    /// <param name="values">The measured values to analyze</param>
    /// <returns>an enumerator over measured values with all non-extrema points removed</returns>
    public static IEnumerable<float> ExtremaPoints(this IEnumerable<float> values)
    {
        // Make sure we don't go into the weeds if we have an empty enumeration float is a value type so it can't be null
        using var it = values.Where(x => !float.IsNaN(x)).GetEnumerator();
        // As in the double overload, NaN is filtered up front, so a leading NaN never becomes
        // lastValue.
        if (!it.MoveNext()) yield break;
        var lastValue = it.Current;
        var priorDiffSign = 0;
        var endValue = float.NaN;
        // remove values that are similar to the previous sample and remember the first value that is not quite like its predecessor
        while (it.MoveNext())
        {
            endValue = it.Current;
            // NaN values are skipped without moving the window, so 1, NaN, 2
            // compares 2 against 1.
            if (double.IsNaN(endValue)) continue;
            var diffsgn = System.Math.Sign(endValue - lastValue);
            if (diffsgn != priorDiffSign)
            {
                // A zero step leaves both the sign and lastValue unchanged, so runs of equal
                // values collapse to their first occurrence.
                if (diffsgn == 0) continue; // equal to prior so no need to record this position
                priorDiffSign = diffsgn;
                yield return lastValue; // found an extrema point record it
            }

            lastValue = endValue; // slide window boundary forward
        }

        // If the last value we tested was not equal to the one before (and the one before something like the one before
        // that) then we left the following value on the table (at the other end)
        if (!float.IsNaN(lastValue)) yield return lastValue;
    }
}
