/*
 * Declares a counter over a long value, with Add, Increment and a Value getter that each return a
 * long.
 */
namespace RalteRo.Util {
    using System.Runtime.CompilerServices;

    public interface ICounter {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        long Add(long v);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        long Increment();

        long Value {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
        }
    }
}
