using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RalteRo.Util
{
    /// <summary>
    /// Id's counting up, starting from 1, shared by all threads
    /// </summary>
    public sealed class IdRuntimeUp : IIdFactory, IDisposable
    {
        public static IdRuntimeUp Default = new IdRuntimeUp();

        IdRuntimeUp() { }

        /// <summary>
        /// Static, so every instance shares one counter. It starts at 0, so the first NextId
        /// returns 1.
        /// </summary>
        private static long _next;

        /// <summary>
        /// Interlocked increment makes each returned value unique across threads, counting 1, 2, 3
        /// and so on.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long NextId() => Interlocked.Increment(ref _next);

        public override string ToString() => $"{GetType()}: #{_next}";

        #region IDisposable Support

        public void Dispose()
        {
            // Nothing to dispose.
        }

        #endregion // IDisposable Support
    }
}
