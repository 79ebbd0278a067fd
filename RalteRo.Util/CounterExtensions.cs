using System.Runtime.CompilerServices;

namespace RalteRo.Util
{
    /// <summary>
    ///     Instrumentation counter.
    /// </summary>
    public static class CounterExtensions
    {
        /// <summary>
        ///     Increment by 1. <see cref="ICounter.Increment" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DoIncrement(this ICounter counter)
        {
            // A null counter is allowed and makes the call a no-op, so instrumentation can be
            // switched off.
            counter?.Increment();
        }

        /// <summary>
        ///     Add value to counter. <see cref="ICounter.Add" />.
        /// </summary>
        /// <param name="v">counter value to add.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DoAdd(this ICounter counter, long v)
        {
            // As with DoIncrement, a null counter silently drops the value.
            counter?.Add(v);
        }
    }
}
