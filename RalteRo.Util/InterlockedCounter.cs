/*
 * A thread-safe 64-bit counter: every update and read goes through Interlocked, so Increment and
 * Add return the value after the change.
 */
using System.Runtime.CompilerServices;
using System.Threading;

namespace RalteRo.Util
{
    public class InterlockedCounter : ICounter
    {
        private long _value;

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long Increment()
        {
            return Interlocked.Increment(ref _value);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long Add(long v)
        {
            return Interlocked.Add(ref _value, v);
        }

        /// <inheritdoc />
        public long Value
        {
            // Interlocked.Read keeps the 64-bit read from tearing on 32-bit platforms.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Interlocked.Read(ref _value);
        }
    }
}
