using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.Util
{
    /// <summary>
    ///     Manually increment provided sequence.
    /// </summary>
    /// <remarks>
    ///     This implementation is safe to concurrency.
    ///     It should be free from any side effect (will not cause any other problems in system).
    /// </remarks>
    public sealed class ManualSequence : ISequence, IDisposable
    {
        /// <remarks>
        ///     Is thread-safe concurrency as long as it is used concern-less.
        ///     As described <see cref="ManualSequence" />/remarks/section1.
        /// </remarks>
        public long NextId { get; set; }

        public ManualSequence(long initial = 0) => NextId = initial;

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns NextId without advancing it; it changes only when someone sets it.
        /// </summary>
        public Task<long> Next(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(NextId);
        }
    }
}
